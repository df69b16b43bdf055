using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NotifierLight
{
    /// <summary>
    /// The on-screen lamp: a small window that shows the colour, for use without a USB lamp.
    /// </summary>
    class ScreenLEDFormFactory : IDeviceFactory
    {
        private readonly ScreenLED fDevice = new ScreenLED();

        public IEnumerable<IDevice> DiscoverDevices()
        {
            yield return fDevice;
        }

        public IDevice GetDeviceById(string id)
        {
            return id == fDevice.Id ? fDevice : null;
        }
    }

    class ScreenLED : IDevice
    {
        private Form fForm;

        [Description("Device path of this device")]
        public string Id { get { return "ScreenBulb"; } }

        [Category("Appearance"), Description("Set a individual text for the device"), Browsable(true)]
        public string Text { get; set; }

        /// <summary>
        /// Shows the lamp window; call it on the UI thread.
        /// </summary>
        public bool Connect()
        {
            if (fForm == null || fForm.IsDisposed)
            {
                fForm = new Form
                {
                    Text = Text ?? Id,
                    FormBorderStyle = FormBorderStyle.FixedToolWindow,
                    ClientSize = new Size(64, 64),
                    TopMost = true,
                    ShowInTaskbar = false,
                    BackColor = Color.Black,
                };
                // Closing the window only hides it: the lamp stays the device until another is chosen.
                fForm.FormClosing += (s, e) => { e.Cancel = e.CloseReason == CloseReason.UserClosing; fForm.Hide(); };
            }
            fForm.Show();
            return true;
        }

        /// <summary>
        /// Switches the lamp off and hides it; call it on the UI thread.
        /// </summary>
        public void Disconnect()
        {
            if (fForm == null) return;
            fForm.BackColor = Color.Black;
            fForm.Hide();
        }

        public void SetColor(Color c)
        {
            var form = fForm;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke((MethodInvoker)(() => form.BackColor = c));
        }
    }
}
