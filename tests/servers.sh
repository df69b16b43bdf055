#!/usr/bin/env bash
# Starts the servers that the tests reach, on loopback only, with their data under /tmp:
# - IMAP (dovecot) on 127.0.0.1:10143, user nltest, password secret, maildir imap/mail/nltest.
set -euo pipefail
D=/tmp/notifierlight-servers
mkdir -p "$D"

# IMAP
I=$D/imap
pkill -f "dovecot -c $I/dovecot.conf" || true
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/10143) 2>/dev/null || break; sleep 0.2; done
rm -rf "$I"
mkdir -p "$I/run" "$I/mail/nltest/new" "$I/mail/nltest/cur" "$I/mail/nltest/tmp"
chown -R nobody:nogroup "$I/mail"
echo "nltest:{PLAIN}secret" > "$I/passwd"
cat > "$I/dovecot.conf" <<CONF
protocols = imap
listen = 127.0.0.1
base_dir = $I/run
state_dir = $I/run
log_path = $I/dovecot.log
ssl = no
disable_plaintext_auth = no
mail_location = maildir:$I/mail/%u
passdb {
  driver = passwd-file
  args = $I/passwd
}
userdb {
  driver = static
  args = uid=nobody gid=nogroup home=$I/mail/%u
}
service imap-login {
  inet_listener imap {
    port = 10143
  }
  inet_listener imaps {
    port = 0
  }
}
CONF
dovecot -c "$I/dovecot.conf"

# PostgreSQL on 127.0.0.1:15432, database and user nltest, password secret, table nl_items;
# the ODBC data source NotifierLightTest in odbc.ini, for ODBCINI.
P=$D/pg
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
[ -f "$P/postmaster.pid" ] && su postgres -c "$BIN/pg_ctl -D $P stop -m fast" >/dev/null || true
rm -rf "$P"
mkdir -p "$P" && chown postgres "$P"
su postgres -c "$BIN/initdb -D $P -A trust" >/dev/null
su postgres -c "$BIN/pg_ctl -D $P -l $P/log -w start -o '-p 15432 -k $P -c listen_addresses=127.0.0.1'" >/dev/null
su postgres -c "psql -h $P -p 15432 -d postgres -q" <<SQL
CREATE USER nltest PASSWORD 'secret';
CREATE DATABASE nltest OWNER nltest;
\c nltest nltest
CREATE TABLE nl_items (id integer);
SQL
cat > "$D/odbc.ini" <<INI
[NotifierLightTest]
Driver = PostgreSQL Unicode
Servername = 127.0.0.1
Port = 15432
Database = nltest
Username = nltest
Password = secret
INI
