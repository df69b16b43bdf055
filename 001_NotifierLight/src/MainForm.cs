using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NotifierLight
{
    /// <summary>
    /// The hidden window behind the tray icon: starts the event sources, the device and the light
    /// thread, and takes the Do-Not-Disturb hotkey.
    /// </summary>
    public class MainForm : Form
    {
        private const int PauseHotkeyId = 1;

        private readonly NotifyIcon fTray = new NotifyIcon();
        private readonly ContextMenuStrip fMenu = new ContextMenuStrip();
        private readonly ToolStripMenuItem fDoNotDisturb;
        private readonly Timer fTrayTimer = new Timer { Interval = 250 };
        private TrayColorDevice fDevice;
        private LightThread fLightThread;
        private Color fTrayColor = Color.Empty;

        public MainForm()
        {
            Text = "NotifierLight";
            ShowInTaskbar = false;
            Opacity = 0;

            fDoNotDisturb = new ToolStripMenuItem("Do-Not-Disturb", null, (s, e) => ToggleDoNotDisturb());
            fMenu.Items.Add(fDoNotDisturb);
            fMenu.Items.Add("Light test", null, (s, e) => NLInit.SetCurrentEvent(NLInit.Lighttest, true));
            fMenu.Items.Add(new ToolStripSeparator());
            fMenu.Items.Add("Exit", null, (s, e) => Exit());
            fTray.ContextMenuStrip = fMenu;
            fTray.Text = Text;
            ShowTrayColor();
            fTray.Visible = true;
            fTrayTimer.Tick += (s, e) => ShowTrayColor();
            fTrayTimer.Start();

            Plugins.Loaded.StartEventPlugins();
            NLInit.UpdateEventQueue();
            SetDevice(Plugins.Loaded.ConnectDevice(true));
            if (NLInit.opt.ShowSplashScreen)
                ShowSplashScreen();
            if (NLInit.opt.LightTestOnStartup)
                NLInit.SetCurrentEvent(NLInit.Lighttest, true);
        }

        /// <summary>
        /// The connected device (null when none is).
        /// </summary>
        public IDevice Device { get { return fDevice != null ? fDevice.Device : null; } }

        /// <summary>
        /// Stops the light thread and the old device, and runs the light thread on the new one.
        /// </summary>
        private void SetDevice(IDevice device)
        {
            if (fLightThread != null) fLightThread.Stop();
            fLightThread = null;
            if (fDevice != null && fDevice.Device != device) fDevice.Device.Disconnect();
            fDevice = device != null ? new TrayColorDevice { Device = device } : null;
            if (fDevice == null) return;
            fLightThread = new LightThread(fDevice);
            fLightThread.Start();
        }

        public void ToggleDoNotDisturb()
        {
            fDoNotDisturb.Checked = !fDoNotDisturb.Checked;
            NLInit.SetCurrentEvent(NLInit.DoNotDisturb, fDoNotDisturb.Checked);
        }

        public void UpdatePauseHotkey()
        {
            SystemHotkey.Unregister(this, PauseHotkeyId);
            SystemHotkey.Register(this, NLInit.opt.PauseHotkey, PauseHotkeyId);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == SystemHotkey.WM_HOTKEY && (int)m.WParam == PauseHotkeyId)
                ToggleDoNotDisturb();
            base.WndProc(ref m);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdatePauseHotkey();
        }

        /// <summary>
        /// The window is hidden once the tray runs; only its handle is needed, for the hotkey.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BeginInvoke((MethodInvoker)Hide);
        }

        /// <summary>
        /// Stops the light thread, switches the device off and saves the settings.
        /// </summary>
        public void Exit()
        {
            SetDevice(null);
            NLInit.settings.SaveDat(NLInit.opt);
            fTrayTimer.Stop();
            fTray.Visible = false;
            Application.Exit();
        }

        /// <summary>
        /// The tray icon: a lamp in the device's current colour, or grey when TNAColorStatus is off.
        /// </summary>
        private void ShowTrayColor()
        {
            var color = (NLInit.opt.TNAColorStatus && fDevice != null) ? fDevice.Color : Color.Gray;
            if (color == fTrayColor) return;
            fTrayColor = color;
            using (var bmp = new Bitmap(16, 16))
            {
                using (var g = Graphics.FromImage(bmp))
                using (var brush = new SolidBrush(color))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(brush, 1, 1, 14, 14);
                    g.DrawEllipse(Pens.DimGray, 1, 1, 14, 14);
                }
                var old = fTray.Icon;
                fTray.Icon = Icon.FromHandle(bmp.GetHicon());
                if (old != null) old.Dispose();
            }
        }

        private void ShowSplashScreen()
        {
            var splash = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(320, 120),
                ShowInTaskbar = false,
                TopMost = true,
                BackColor = Color.Black,
            };
            splash.Controls.Add(new Label
            {
                Text = "NotifierLight " + GetType().Assembly.GetName().Version,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.White,
                Font = new Font(FontFamily.GenericSansSerif, 16),
            });
            var close = new Timer { Interval = 2500 };
            close.Tick += (s, e) => { close.Dispose(); splash.Close(); };
            close.Start();
            splash.Show();
        }

        /// <summary>
        /// Passes every colour on to the device and keeps the last one for the tray icon.
        /// </summary>
        private class TrayColorDevice : IDevice
        {
            public IDevice Device;
            public Color Color = Color.Black;

            public string Id { get { return Device.Id; } }
            public bool Connect() { return Device.Connect(); }
            public void Disconnect() { Device.Disconnect(); }

            public void SetColor(Color c)
            {
                Color = c;
                Device.SetColor(c);
            }
        }
    }
}
