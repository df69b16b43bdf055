/*
 * Runs the whole program as a user would. Env.Reset writes the settings.json under test and
 * reloads the plug-ins, Env.Start starts the program, and the checks read the shared NLInit.opt,
 * Plugins.Loaded and the on-screen lamp's window. Each test ends with form.Exit, which switches
 * the lamp off. The restart test relies on changes made in one run being there after a later
 * Env.Start with no Reset in between.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    public class MainProgramTests
    {
        /// <summary>
        /// The base settings, with splash screen and startup light test off so the lamp goes
        /// straight to Red. Other tests splice a key in by replacing the "LightTestOnStartup" key
        /// name with the new key followed by that name, so it lands inside options.
        /// </summary>
        const string ScreenBulbRed = @"{ ""options"": { ""LightDevice"": ""ScreenBulb"", ""ShowSplashScreen"": false,
            ""LightTestOnStartup"": false, ""DefaultLight"": { ""Name"": ""Static"", ""Color"": ""Red"" } } }";

        // The start loads the settings and the plug-ins, restarts the saved sources and
        // lights the configured device.
        [Fact]
        public void Start_RestartsSourcesAndLightsTheConfiguredLamp()
        {
            // One saved source, ID p1 of the Process factory; its event key in the queue is the
            // factory name, a dot and the ID, giving "Process.p1".
            Env.Reset(ScreenBulbRed.Replace("\"LightTestOnStartup\"", "\"Sources\": { \"p1\": \"Process\" }, \"LightTestOnStartup\""));
            var form = Env.Start();
            // Kept outside the try so that the same window can still be checked for black after
            // Exit.
            Form lamp = null;
            try
            {
                Assert.Contains(Plugins.Loaded.Plugs, p => p.Name == "SystemParams");
                Assert.Equal("p1", Plugins.Loaded.EventSources.Single().ID);
                Assert.Contains("Process.p1", NLInit.opt.EventQueue);
                Assert.Equal("ScreenBulb", form.Device.Id);
                // The assignment inside the condition keeps the last lamp window found, for the
                // check after Exit.
                Assert.True(Env.Pump(() => (lamp = Env.Lamp()).BackColor.ToArgb() == Color.Red.ToArgb()));
            }
            finally { form.Exit(); }
            // Exit switches the lamp off.
            Assert.Equal(Color.Black.ToArgb(), lamp.BackColor.ToArgb());
        }

        // What the user changed is back after a restart.
        [Fact]
        public void Restart_KeepsTheChangedPatternAndColour()
        {
            Env.Reset(ScreenBulbRed);
            var form = Env.Start();
            var prop = TypeDescriptor.GetProperties(NLInit.opt)["PauseLight"];
            // Set as the property grid sets it: the converter makes a new Pulse pattern from its
            // name, and then its Color is set through its descriptor.
            prop.SetValue(NLInit.opt, prop.Converter.ConvertFromString("Pulse"));
            TypeDescriptor.GetProperties(NLInit.opt.PauseLight)["Color"].SetValue(NLInit.opt.PauseLight, Color.FromArgb(10, 20, 30));
            form.Exit();

            // The second start has only what the first run left in the data folder.
            form = Env.Start();
            form.Exit();
            Assert.Equal("Pulse", NLInit.opt.PauseLight.Name);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), ((Color)TypeDescriptor.GetProperties(NLInit.opt.PauseLight)["Color"].GetValue(NLInit.opt.PauseLight)).ToArgb());
            Assert.Equal("Static", NLInit.opt.DefaultLight.Name);
            Assert.Equal("ScreenBulb", NLInit.opt.LightDevice);
        }

        // A settings.json that does not parse: the defaults are used and the start goes on.
        [Fact]
        public void Start_WithBadSettings_UsesTheDefaults()
        {
            Env.Reset("{ not json");
            MainForm form;
            // The start may show a message box about the bad file; Dismiss closes it, so Start
            // does not block.
            using (Dismiss.MessageBoxes())
                form = Env.Start();
            form.Exit();
            // "None" is the default Available light, and with no LightDevice no device connects.
            Assert.Equal("None", NLInit.opt.DefaultLight.Name);
            Assert.Null(form.Device);
        }

        // A plug-in whose dependency is missing: the start shows the error and goes on with the
        // program's own patterns and devices.
        [Fact]
        public void Start_WithAPluginThatDoesNotLoad_GoesOn()
        {
            var dependency = Path.Combine(Path.GetTempPath(), "Dependency" + System.Guid.NewGuid() + ".dll");
            var broken = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "plugins", "Broken.dll");
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            // Broken.dll references a Dependency type from an assembly that is deleted next, so
            // loading that plug-in fails on the missing assembly; the GUID keeps the temporary
            // name unique.
            compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = dependency }, "public class Dependency { }");
            compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { dependency }, broken), "public class Broken { public static Dependency D; }");
            File.Delete(dependency);
            MainForm form = null;
            try
            {
                using (Dismiss.MessageBoxes())
                {
                    // Reset loads the plug-ins too, so it also runs while the error boxes are
                    // being dismissed.
                    Env.Reset(ScreenBulbRed);
                    form = Env.Start();
                }
                Assert.Equal("ScreenBulb", form.Device.Id);
                Assert.True(Env.Pump(() => Env.Lamp().BackColor.ToArgb() == Color.Red.ToArgb()));
            }
            finally
            {
                // Removed so that later tests do not load the broken plug-in.
                File.Delete(broken);
                if (form != null) form.Exit();
            }
        }

        // The hotkey: Do-Not-Disturb from WM_HOTKEY plays PauseLight, and again returns
        // to the Available light.
        [Fact]
        public void PauseHotkey_TogglesDoNotDisturb()
        {
            Env.Reset(ScreenBulbRed.Replace("\"LightTestOnStartup\"", "\"PauseLight\": { \"Name\": \"Static\", \"Color\": \"Blue\" }, \"LightTestOnStartup\""));
            var form = Env.Start();
            try
            {
                var hotkey = Message.Create(form.Handle, SystemHotkey.WM_HOTKEY, (System.IntPtr)1, System.IntPtr.Zero);
                // WndProc is protected, so reflection calls it directly with the built message
                // instead of registering a system hotkey.
                var wndProc = typeof(MainForm).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                wndProc.Invoke(form, new object[] { hotkey });
                Assert.Equal(NLInit.DoNotDisturb, NLInit.GetCurrentEvent());
                Assert.True(Env.Pump(() => Env.Lamp().BackColor.ToArgb() == Color.Blue.ToArgb()));
                wndProc.Invoke(form, new object[] { hotkey });
                // The second hotkey ends Do-Not-Disturb, and the lamp goes back from PauseLight's
                // Blue to the Available Red.
                Assert.True(Env.Pump(() => Env.Lamp().BackColor.ToArgb() == Color.Red.ToArgb()));
            }
            finally { form.Exit(); }
        }
    }
}
