using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    /// <summary>
    /// The plug-ins as the program loads them from its plugins folder.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Adds a source of the named factory as the program does; its instance is the plug-in's
        /// PlugMain.
        /// </summary>
        public static EventPlugin AddSource(string factory)
        {
            return Plugins.Loaded.NewEventPlugin(Plugins.Loaded.Plugs.Single(p => p.Name == factory));
        }

        /// <summary>
        /// Runs the light thread on a recording device while the check runs.
        /// </summary>
        internal static void WithLight(Action<RecordingDevice> check)
        {
            NLInit.opt.DefaultLight = Env.Pattern("Static", Color.Green);
            var device = new RecordingDevice();
            var thread = new LightThread(device);
            thread.Start();
            try { check(device); }
            finally { thread.Stop(); }
        }

        // A Process source lights while the process runs, and goes off when it ends.
        [Fact]
        public void Process_LightsWhileTheProcessRuns()
        {
            Env.Reset();
            var source = AddSource("Process");
            dynamic plug = source.Instance;
            plug.PlugProcess = Env.Pattern("Static", Color.Blue);
            plug.MonitoredProcess = "sleep";
            plug.CheckActive = true;
            Assert.Contains("Process." + source.ID, NLInit.opt.EventQueue);
            WithLight(device =>
            {
                Assert.True(device.WaitFor(Color.Green));
                var sleep = Process.Start("sleep", "30");
                Assert.True(device.WaitFor(Color.Blue));
                sleep.Kill();
                Assert.True(device.WaitFor(Color.Green));
                // CheckActive false: on while it does not run.
                plug.CheckActive = false;
                Assert.True(device.WaitFor(Color.Blue));
            });
            // The process settings are static: later sources begin with the default again.
            plug.CheckActive = true;
            Plugins.Loaded.RemoveEventPlugin(source);
        }

        // Drive space at or below the threshold, and CPU usage above its percentage,
        // turn their events on.
        [Fact]
        public void SystemParams_DriveSpaceAndCPUUsage()
        {
            Env.Reset();
            var source = AddSource("SystemParams");
            dynamic plug = source.Instance;
            plug.DriveSpace = Env.Pattern("Static", Color.Red);
            plug.CPUUsagePercent = 101;
            WithLight(device =>
            {
                Assert.True(device.WaitFor(Color.Green));
                plug.DriveName = "/";
                plug.FreeDriveSpaceMB = long.MaxValue;
                Assert.True(device.WaitFor(Color.Red));
            });
            Assert.False(plug.CheckDriveSpaceFull(""));
            Assert.True(plug.CheckDriveSpaceFull("/no/such/drive/"));
            plug.FreeDriveSpaceMB = -1L;
            Assert.False(plug.CheckDriveSpaceFull("/"));
            Assert.False(plug.CheckCPUUsage());
            plug.CPUUsagePercent = -1;
            // Mono's CPU counter can read below zero over a sample of a few milliseconds.
            System.Threading.Thread.Sleep(200);
            Assert.True(plug.CheckCPUUsage());
            Plugins.Loaded.RemoveEventPlugin(source);
        }

        // Session switches never arrive on Linux, so the handler is called for each
        // reason it handles.
        [Fact]
        public void SessionLocked_HandlesEachReason()
        {
            Env.Reset();
            var source = AddSource("SessionLocked");
            dynamic plug = source.Instance;
            var events = ((IEventPlugin)plug).GetEvents().ToArray();
            Func<string> state = () => (events[0].IsOn ? "L" : "-") + (events[1].IsOn ? "R" : "-");
            Assert.Equal("SessionLocked", events[0].Name);
            plug.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.RemoteConnect));
            Assert.Equal("-R", state());
            plug.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.RemoteDisconnect));
            Assert.Equal("L-", state());
            plug.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock));
            Assert.Equal("--", state());
            plug.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
            Assert.Equal("L-", state());
            plug.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleConnect));
            Assert.Equal("--", state());
            Plugins.Loaded.RemoveEventPlugin(source);
        }

        // Ambilight shows the average colour of the screen.
        [Fact]
        public void Ambilight_ShowsTheScreensColour()
        {
            Env.Reset();
            var screen = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Bounds = Screen.PrimaryScreen.Bounds,
                BackColor = Color.FromArgb(200, 100, 50),
            };
            screen.Show();
            var device = new RecordingDevice();
            var stop = ((LightSequence)TypeDescriptor.GetConverter(typeof(LightSequence)).ConvertFromString("Ambilight")).Start(device);
            try { Assert.True(device.WaitFor(screen.BackColor)); }
            finally { stop(); screen.Close(); }
        }
    }
}
