#!/usr/bin/env bash
# Starts the servers that the tests reach, on loopback only, with their data under /tmp:
# - IMAP (dovecot) on 127.0.0.1:10143, user nltest, password secret, maildir imap/mail/nltest.
set -euo pipefail
D=/tmp/notifierlight-servers
mkdir -p "$D"

# IMAP
I=$D/imap
[ -f "$I/run/master.pid" ] && kill "$(cat "$I/run/master.pid")" 2>/dev/null && sleep 1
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
