using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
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
            var sources = new ToolStripMenuItem("Event sources");
            sources.DropDownItems.Add("-");
            sources.DropDownOpening += (s, e) => ListSources(sources);
            fMenu.Items.Add(sources);
            var devices = new ToolStripMenuItem("Devices");
            devices.DropDownItems.Add("-");
            devices.DropDownOpening += (s, e) => ListDevices(devices);
            fMenu.Items.Add(devices);
            fMenu.Items.Add("Options...", null, (s, e) => ShowOptions());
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

        /// <summary>
        /// "Add" with every event plug-in factory, then each active source with its settings and
        /// its removal.
        /// </summary>
        private void ListSources(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            var add = new ToolStripMenuItem("Add");
            foreach (var factory in Plugins.Loaded.Plugs)
            {
                var f = factory;
                var image = f as IPluginImageMetadata;
                add.DropDownItems.Add(new ToolStripMenuItem(f.Name, image != null ? HelpFunctionPool.ResizeImage(image.Icon, 16, 16) : null, (s, e) => AddSource(f)) { ToolTipText = f.Description });
            }
            menu.DropDownItems.Add(add);
            menu.DropDownItems.Add(new ToolStripSeparator());
            foreach (var source in Plugins.Loaded.EventSources.ToList())
            {
                var src = source;
                var item = new ToolStripMenuItem(src.Factory.Name + " " + src.ID.Substring(0, Math.Min(8, src.ID.Length)));
                item.DropDownItems.Add("Settings...", null, (s, e) => ShowSourceSettings(src));
                item.DropDownItems.Add("Remove", null, (s, e) => RemoveSource(src));
                menu.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Adds a source of the factory, unless it allows one instance and has it; its settings
        /// file is written at once.
        /// </summary>
        internal EventPlugin AddSource(IEventPluginFactory factory)
        {
            if (!factory.AllowMultipleInstances && Plugins.Loaded.EventSources.Any(p => p.Factory == factory))
            {
                MessageBox.Show(factory.Name + " runs once only.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            var source = Plugins.Loaded.NewEventPlugin(factory);
            NLInit.settings.SaveDatPlug(source.ID, source.Instance);
            NLInit.settings.SaveDat(NLInit.opt);
            return source;
        }

        internal void RemoveSource(EventPlugin source)
        {
            Plugins.Loaded.RemoveEventPlugin(source);
            NLInit.settings.SaveDat(NLInit.opt);
        }

        /// <summary>
        /// Edits a source's settings, saves them under its ID and restarts it with them.
        /// </summary>
        internal void ShowSourceSettings(EventPlugin source)
        {
            ShowSettings(source.Factory.Name, source.Instance);
            NLInit.settings.SaveDatPlug(source.ID, source.Instance);
            source.Instance.StopPlugin();
            source.Instance.StartPlugin();
        }

        /// <summary>
        /// Every device of every factory, the connected one checked, then its settings.
        /// </summary>
        private void ListDevices(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            foreach (var device in Plugins.Loaded.ListAllDevices())
            {
                var d = device;
                var text = TypeDescriptor.GetProperties(d)["Text"];
                menu.DropDownItems.Add(new ToolStripMenuItem((text != null ? text.GetValue(d) as string : null) ?? d.Id, null, (s, e) => PickDevice(d)) { Checked = d == Device });
            }
            menu.DropDownItems.Add(new ToolStripSeparator());
            menu.DropDownItems.Add(new ToolStripMenuItem("Device settings...", null, (s, e) =>
            {
                ShowSettings(Device.Id, Device);
                NLInit.settings.SaveDatDevice(Device);
            }) { Enabled = Device != null });
        }

        /// <summary>
        /// Makes the device the configured one, switches the old one off and lights the new one.
        /// </summary>
        internal void PickDevice(IDevice device)
        {
            if (device == Device) return;
            NLInit.opt.LightDevice = device.Id;
            SetDevice(Plugins.Loaded.ConnectDevice(false));
            NLInit.settings.SaveDat(NLInit.opt);
        }

        /// <summary>
        /// The options, saved when the dialog closes; advanced mode shows the hidden settings.
        /// </summary>
        internal void ShowOptions()
        {
            var grid = new PropertyGrid { SelectedObject = NLInit.opt };
            EventHandler advancedModeChanged = (s, e) =>
            {
                grid.BrowsableAttributes = NLInit.opt.AdvancedMode ? new AttributeCollection() : new AttributeCollection(BrowsableAttribute.Yes);
                grid.Refresh();
            };
            advancedModeChanged(null, EventArgs.Empty);
            NLInit.opt.AdvancedModeChanged += advancedModeChanged;
            var advanced = new CheckBox { Text = "Advanced mode", Dock = DockStyle.Bottom, Checked = NLInit.opt.AdvancedMode };
            advanced.CheckedChanged += (s, e) => NLInit.opt.AdvancedMode = advanced.Checked;
            ShowSettings("Options", grid, advanced);
            NLInit.opt.AdvancedModeChanged -= advancedModeChanged;
            NLInit.settings.SaveDat(NLInit.opt);
        }

        private void ShowSettings(string title, object obj)
        {
            ShowSettings(title, new PropertyGrid { SelectedObject = obj }, null);
        }

        /// <summary>
        /// The property grid in a dialog, with the extra control under it.
        /// </summary>
        private void ShowSettings(string title, PropertyGrid grid, Control extra)
        {
            grid.Dock = DockStyle.Fill;
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            using (var dialog = new Form { Text = title, Width = 420, Height = 520, StartPosition = FormStartPosition.CenterScreen, CancelButton = close })
            {
                dialog.Controls.Add(grid);
                if (extra != null) dialog.Controls.Add(extra);
                dialog.Controls.Add(close);
                dialog.ShowDialog();
            }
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
