using System.Drawing;
using System.IO;
using System.Linq;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    public class DeviceTests
    {
        // The on-screen lamp is listed, picked by its Id, shows the colour and goes off;
        // its Text is kept in devices.json.
        [Fact]
        public void ScreenBulb_IsListedConnectedAndLit_AndItsTextIsKept()
        {
            Env.Reset();
            Assert.Contains(Plugins.Loaded.ListAllDevices(), d => d.Id == "ScreenBulb");
            NLInit.opt.LightDevice = "ScreenBulb";
            var device = Plugins.Loaded.ConnectDevice(true);
            Assert.Equal("ScreenBulb", device.Id);
            device.SetColor(Color.Orange);
            Assert.True(Env.Pump(() => Env.Lamp().BackColor.ToArgb() == Color.Orange.ToArgb()));
            var lamp = Env.Lamp();
            device.Disconnect();
            Assert.Equal(Color.Black.ToArgb(), lamp.BackColor.ToArgb());

            var text = device.GetType().GetProperty("Text");
            text.SetValue(device, "Desk lamp");
            NLInit.settings.SaveDatDevice(device);
            text.SetValue(device, null);
            NLInit.settings.LoadDatDevice(device);
            Assert.Equal("Desk lamp", text.GetValue(device));
        }

        // No device configured and no USB lamp: nothing connects.
        [Fact]
        public void ConnectDevice_WithNoLampConfigured_GivesNull()
        {
            Env.Reset();
            Assert.Null(Plugins.Loaded.ConnectDevice(true));
        }
    }
}
