using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    /// <summary>
    /// The tray menu's dialogs and actions, through MainForm's handlers.
    /// </summary>
    public class TrayDialogTests
    {
        const string NoDevice = @"{ ""options"": { ""ShowSplashScreen"": false, ""LightTestOnStartup"": false,
            ""DefaultLight"": { ""Name"": ""Static"", ""Color"": ""Red"" } } }";

        // A source is added with its file, comes back at the next start, is added once
        // only where the factory says so, and its removal drops its file and queue keys.
        [Fact]
        public void EventSource_AddRestartRemove()
        {
            Env.Reset(NoDevice);
            var form = Env.Start();
            var process = Plugins.Loaded.Plugs.Single(p => p.Name == "Process");
            var source = form.AddSource(process);
            ((dynamic)source.Instance).PlugProcess = Env.Pattern("Blink", Color.Blue);
            NLInit.settings.SaveDatPlug(source.ID, source.Instance);
            form.Exit();

            form = Env.Start();
            try
            {
                source = Plugins.Loaded.EventSources.Single();
                Assert.Equal("Blink", ((dynamic)source.Instance).PlugProcess.Name);
                process = Plugins.Loaded.Plugs.Single(p => p.Name == "Process");
                using (Dismiss.MessageBoxes())
                    Assert.Null(form.AddSource(process));
                Assert.Single(Plugins.Loaded.EventSources);
                Assert.NotNull(form.AddSource(Plugins.Loaded.Plugs.Single(p => p.Name == "SystemParams")));

                form.RemoveSource(source);
                Assert.False(File.Exists(Path.Combine(settings.NLPlugDataFolder, source.ID + ".json")));
                Assert.DoesNotContain(NLInit.opt.EventQueue, k => k.EndsWith(source.ID));
                Assert.DoesNotContain(source.ID, File.ReadAllText(Env.DataFile("settings.json")));
            }
            finally { form.Exit(); }
        }

        // Picking the on-screen lamp lights it, shows its colour in the tray icon and is
        // kept for the next start.
        [Fact]
        public void PickDevice_LightsItAndTheTrayIcon()
        {
            Env.Reset(NoDevice);
            var form = Env.Start();
            try
            {
                Assert.Null(form.Device);
                form.PickDevice(Plugins.Loaded.ListAllDevices().Single(d => d.Id == "ScreenBulb"));
                Assert.Equal("ScreenBulb", form.Device.Id);
                Assert.True(Env.Pump(() => Env.Lamp().BackColor.ToArgb() == Color.Red.ToArgb()));
                var tray = typeof(MainForm).GetField("fTrayColor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.True(Env.Pump(() => ((Color)tray.GetValue(form)).ToArgb() == Color.Red.ToArgb()));
                Assert.Contains("\"LightDevice\": \"ScreenBulb\"", File.ReadAllText(Env.DataFile("settings.json")));
            }
            finally { form.Exit(); }
        }

        // The options dialog shows the hidden settings in advanced mode and saves the
        // options when it closes.
        [Fact]
        public void Options_AdvancedModeShowsHiddenSettings_AndClosingSaves()
        {
            Env.Reset(NoDevice);
            var form = Env.Start();
            AttributeCollection shown = null;
            try
            {
                File.Delete(Env.DataFile("settings.json"));
                // The test host has no entry assembly, which StartWithWindows reads.
                Application.ThreadException += (s, e) => Assert.Contains("StartWithWindows", e.Exception.Message);
                using (Dismiss.Forms(f => f.Text == "Options", dialog =>
                {
                    dialog.Controls.OfType<CheckBox>().Single().Checked = true;
                    shown = dialog.Controls.OfType<PropertyGrid>().Single().BrowsableAttributes;
                }))
                    form.ShowOptions();
            }
            finally { form.Exit(); }
            Assert.True(NLInit.opt.AdvancedMode);
            Assert.DoesNotContain(BrowsableAttribute.Yes, shown.Cast<System.Attribute>());
            Assert.Contains("\"AdvancedMode\": true", File.ReadAllText(Env.DataFile("settings.json")));
        }
    }
}
