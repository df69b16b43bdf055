using System;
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
        const string Maildir = "/tmp/notifierlight-servers/imap/mail/nltest/";

        // Job 8: GotMail is on while the INBOX holds an unseen message and off once it is seen;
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
            var name = "nl" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Maildir + "new/" + name, "From: a@example.org\r\nSubject: Hello\r\n\r\nHello\r\n");
            plug.TimerTick(null);
            Assert.True(mail.IsOn);

            // Read: the message gets the Seen flag in its maildir name.
            var file = Directory.GetFiles(Maildir + "new").Concat(Directory.GetFiles(Maildir + "cur")).Single(f => Path.GetFileName(f).StartsWith(name));
            File.Move(file, Maildir + "cur/" + name + ":2,S");
            plug.TimerTick(null);
            Assert.False(mail.IsOn);

            File.WriteAllText(Maildir + "new/" + name + "b", "Subject: Again\r\n\r\nHello\r\n");
            plug.Password = "wrong";
            plug.TimerTick(null);
            Assert.False(mail.IsOn);
            Plugins.Loaded.RemoveEventPlugin(source);
        }
    }
}
