using System;
using System.IO;
using System.Linq;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    /// <summary>
    /// TapiEvents through the TAPI stand-in: a line is a file in TAPI_LINES, and a call state
    /// written into it is raised on the open line.
    /// </summary>
    public class TapiTests
    {
        // The lines are listed; on the chosen line Offering and DialTone turn IncomingCall
        // on, Connected turns ConnectedCall on and IncomingCall off, Disconnected and any other
        // state turn both off. Each state is logged.
        [Fact]
        public void TapiEvents_FollowTheChosenLinesCallStates()
        {
            Env.Reset();
            var lines = Path.Combine(settings.NLDataFolder, "tapi-lines");
            Directory.CreateDirectory(lines);
            File.WriteAllText(Path.Combine(lines, "Line1"), "");
            File.WriteAllText(Path.Combine(lines, "Line2"), "");
            Environment.SetEnvironmentVariable("TAPI_LINES", lines);
            var source = PluginTests.AddSource("TapiEvents");
            dynamic plug = source.Instance;
            Assert.Equal("", plug.TapiDevice);
            Assert.Equal(new[] { "Line1", "Line2" }, ArrayDropDown.values.Select(v => v.ToString()));

            plug.TapiDevice = "Line2";
            plug.StopPlugin();
            plug.StartPlugin();
            var events = ((IEventPlugin)plug).GetEvents().ToArray();
            Func<string, string> raise = state =>
            {
                // Raised from outside the program, as the telephone does.
                System.Diagnostics.Process.Start("sh", "-c 'echo " + state + " >> " + Path.Combine(lines, "Line2") + "'").WaitForExit();
                System.Threading.Thread.Sleep(400);
                return (events[0].IsOn ? "I" : "-") + (events[1].IsOn ? "C" : "-");
            };
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NotifierLight.log");
            var logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            Assert.Equal("I-", raise("Offering"));
            // The program's log4net configuration writes the plug-in's log beside the program.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Position = logged;
                Assert.Contains("[TAPI State] Offering", reader.ReadToEnd());
            }
            Assert.Equal("-C", raise("Connected"));
            Assert.Equal("--", raise("Disconnected"));
            Assert.Equal("I-", raise("DialTone"));
            Assert.Equal("--", raise("Busy"));
            Plugins.Loaded.RemoveEventPlugin(source);
        }

        // With no line chosen, starting and stopping leave the program running.
        [Fact]
        public void TapiEvents_NoLineChosen_StartsAndStops()
        {
            Env.Reset();
            var source = PluginTests.AddSource("TapiEvents");
            dynamic plug = source.Instance;
            plug.TapiDevice = "";
            plug.StopPlugin();
            plug.StartPlugin();
            Plugins.Loaded.RemoveEventPlugin(source);
            Assert.Empty(Plugins.Loaded.EventSources);
        }
    }
}
