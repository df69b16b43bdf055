using System;
using System.Windows.Forms;

namespace NotifierLight
{
    static class Program
    {
        /// <summary>
        /// Runs the tray; its MainForm is the hidden MainForm.
        /// </summary>
        public static ApplicationContext Context;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Start();
            Application.Run(Context);
        }

        /// <summary>
        /// Loads the plug-ins (the patterns in settings.json need them) and the settings, then
        /// creates the tray, which starts the rest.
        /// </summary>
        public static void Start()
        {
            Plugins.Load();
            xmlsettings dat = NLInit.settings.LoadDat();
            NLInit.opt = (dat != null && dat.options != null) ? dat.options : new options();
            Context = new ApplicationContext(new MainForm());
        }
    }
}
