/*
 * Polls an IMAP server and keeps the single "GotMail" event on while the inbox has unseen
 * messages. StartPlugin starts a thread-pool timer, and each TimerTick calls CountUnseen, which
 * opens a new connection, logs in, counts unseen inbox messages read-only and disconnects. Any
 * failure is logged at debug level and turns the event off. Settings are read on every tick, so
 * edits apply from the next check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;

namespace NotifierLight
{
    /// <summary>
    /// On while the INBOX of the IMAP mailbox holds unseen mail.
    /// </summary>
    public class PlugMain : IEventPlugin
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PlugMain));

        private Event MailEvent = new Event("GotMail");
        private Timer timer;

        [Category("Mail")]
        public LightSequence GotMail
        {
            get { return MailEvent.Sequence; }
            set { MailEvent.Sequence = value; }
        }

        [Category("IMAP")]
        [Description("Name or address of the IMAP server")]
        public string Server { get; set; } = "";

        [Category("IMAP")]
        public int Port { get; set; } = 993;

        [Category("IMAP")]
        [Description("True connects with SSL/TLS")]
        public bool SSL { get; set; } = true;

        [Category("IMAP")]
        public string User { get; set; } = "";

        [Category("IMAP")]
        [PasswordPropertyText(true)]
        public string Password { get; set; } = "";

        public IEnumerable<Event> GetEvents()
        {
            yield return MailEvent;
        }

        public void StartPlugin()
        {
            // Checks immediately, then every 15 s on a thread-pool thread.
            timer = new Timer(TimerTick, null, 0, 15000);
        }

        public void StopPlugin()
        {
            // A tick already running when the timer is disposed may still finish and set IsOn.
            if (timer != null) timer.Dispose();
            timer = null;
        }

        public void TimerTick(object obj)
        {
            // A mailbox that can't be reached, or a wrong password, leaves the light off.
            try
            {
                // An empty Server short-circuits, so no connection is tried and the light stays
                // off.
                MailEvent.IsOn = Server != "" && CountUnseen() > 0;
            }
            catch (Exception e)
            {
                log.Debug(e.Message);
                MailEvent.IsOn = false;
            }
        }

        private int CountUnseen()
        {
            using (var client = new ImapClient())
            {
                // With SSL false no TLS is used at all, so Port must then accept a plain
                // connection; the default 993 pairs with SslOnConnect.
                client.Connect(Server, Port, SSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                client.Authenticate(User, Password);
                client.Inbox.Open(FolderAccess.ReadOnly);
                int unseen = client.Inbox.Search(SearchQuery.NotSeen).Count;
                // Disconnect(true) logs out cleanly; if an earlier step throws, only the using
                // block's Dispose runs.
                client.Disconnect(true);
                return unseen;
            }
        }
    }
}
