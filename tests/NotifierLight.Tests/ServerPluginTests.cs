/*
 * Checks the mail and database plug-ins against local servers that tests/servers.sh starts. Each
 * test creates a source through PluginTests.AddSource and sets its properties through dynamic. It
 * then calls TimerTick(null) itself, so each poll runs at once instead of waiting for the
 * plug-in's timer. Mail state is changed by writing and renaming files in the user's maildir.
 * Database rows are changed over a connection of the test's own, and the plug-in's result is read
 * from its one event.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    /// <summary>
    /// The plug-ins that reach a server: the servers are the ones that tests/servers.sh starts.
    /// </summary>
    public class ServerPluginTests
    {
        /// <summary>
        /// The test user's maildir, where new holds messages not yet seen and cur holds messages
        /// with their flags after ":2,".
        /// </summary>
        const string Maildir = "/tmp/notifierlight-servers/imap/mail/nltest/";

        // GotMail is on while the INBOX holds an unseen message and off once it is seen;
        // a wrong password leaves it off.
        [Fact]
        public void GotMail_OnWhileTheInboxHoldsUnseenMail()
        {
            Env.Reset();
            var source = PluginTests.AddSource("GotMail");
            dynamic plug = source.Instance;
            plug.Server = "127.0.0.1";
            plug.Port = 10143;
            plug.SSL = false;
            plug.User = "nltest";
            plug.Password = "secret";
            var mail = ((IEventPlugin)plug).GetEvents().Single();
            // Both folders are cleared so that only this test's messages are in the INBOX.
            foreach (var old in Directory.GetFiles(Maildir + "new").Concat(Directory.GetFiles(Maildir + "cur")))
                File.Delete(old);
            // A unique name, so that the file can still be found by its prefix after the server
            // renames it.
            var name = "nl" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Maildir + "new/" + name, "From: a@example.org\r\nSubject: Hello\r\n\r\nHello\r\n");
            plug.TimerTick(null);
            Assert.True(mail.IsOn);

            // Read: the message gets the Seen flag in its maildir name.
            var file = Directory.GetFiles(Maildir + "new").Concat(Directory.GetFiles(Maildir + "cur")).Single(f => Path.GetFileName(f).StartsWith(name));
            // The S flag after ":2," marks the message as Seen.
            File.Move(file, Maildir + "cur/" + name + ":2,S");
            plug.TimerTick(null);
            Assert.False(mail.IsOn);

            // A new unseen message is there, but the login with the wrong password fails, so the
            // event must stay off.
            File.WriteAllText(Maildir + "new/" + name + "b", "Subject: Again\r\n\r\nHello\r\n");
            plug.Password = "wrong";
            plug.TimerTick(null);
            Assert.False(mail.IsOn);
            Plugins.Loaded.RemoveEventPlugin(source);
        }
    

        static OdbcConnection Database()
        {
            // unixODBC reads the data sources of tests/servers.sh from ODBCINI.
            Environment.SetEnvironmentVariable("ODBCINI", "/tmp/notifierlight-servers/odbc.ini");
            // The environment variable is set before Open because the DSN is looked up when the
            // connection opens.
            var db = new OdbcConnection("DSN=NotifierLightTest");
            db.Open();
            return db;
        }

        static object Scalar(OdbcConnection db, string sql, params object[] values)
        {
            var cmd = new OdbcCommand(sql, db);
            // The markers in the SQL are positional "?", so the order of the values decides the
            // binding; the names p0, p1 and so on only keep the parameters apart.
            foreach (var v in values) cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, v);
            return cmd.ExecuteScalar();
        }

        // The query's scalar is compared with CompareResult by Operate, on each poll.
        [Fact]
        public void ODBC_ComparesTheQueryResult()
        {
            Env.Reset();
            using (var db = Database())
            {
                Scalar(db, "DELETE FROM nl_items");
                Scalar(db, "INSERT INTO nl_items (id) VALUES (?), (?)", 1, 2);
                var source = PluginTests.AddSource("ODBC");
                dynamic plug = source.Instance;
                plug.DSN = "NotifierLightTest";
                plug.SQLQuery = "SELECT count(*) FROM nl_items";
                plug.CompareResult = 2.0;
                plug.StopPlugin();
                // Restarted so that the plug-in connects with the new DSN and query.
                plug.StartPlugin();
                var odbc = ((IEventPlugin)plug).GetEvents().Single();
                Func<string, bool> on = op =>
                {
                    // Operate's enum type is read from the plug-in itself and the value is parsed
                    // by name.
                    plug.Operate = Enum.Parse(plug.Operate.GetType(), op);
                    plug.TimerTick(null);
                    return odbc.IsOn;
                };
                Assert.True(on("Is"));
                Assert.False(on("IsNot"));
                // With a count of 2 against 2, both Higher and Lower are on, so each of them also
                // holds when the values are equal.
                Assert.True(on("Higher"));
                Assert.True(on("Lower"));
                plug.CompareResult = 3.0;
                Assert.False(on("Higher"));
                Assert.True(on("Lower"));
                Assert.True(on("IsNot"));
                // The count drops to 1, so "Is" against 2 is off.
                Scalar(db, "DELETE FROM nl_items WHERE id = ?", 2);
                plug.CompareResult = 2.0;
                Assert.False(on("Is"));

                // Removed: its connection is closed.
                Func<long> connections = () => Convert.ToInt64(Scalar(db, "SELECT count(*) FROM pg_stat_activity WHERE datname = ?", "nltest"));
                // Two sessions on the database: this test's own connection and the plug-in's.
                Assert.Equal(2, connections());
                Plugins.Loaded.RemoveEventPlugin(source);
                // Polled, because the connection may close some time after the source is removed.
                Assert.True(Env.Pump(() => connections() == 1));
            }
        }

        // A data source that does not exist is reported, and leaves the light off.
        [Fact]
        public void ODBC_UnknownDataSource_IsReportedAndStaysOff()
        {
            Env.Reset();
            var source = PluginTests.AddSource("ODBC");
            dynamic plug = source.Instance;
            plug.DSN = "NoSuchDataSource";
            plug.StopPlugin();
            var reported = false;
            // The message box is shown while StartPlugin runs, so reported is set before
            // StartPlugin returns.
            using (Dismiss.MessageBoxes(f => reported = true))
                plug.StartPlugin();
            Assert.True(reported);
            // Gives the plug-in's timer time for a poll before the event is checked.
            System.Threading.Thread.Sleep(200);
            Assert.False(((IEventPlugin)plug).GetEvents().Single().IsOn);
            Plugins.Loaded.RemoveEventPlugin(source);
        }
    }
}
