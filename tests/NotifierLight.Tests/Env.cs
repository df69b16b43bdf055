using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    /// <summary>
    /// Keeps the settings in a fresh folder; the plugins folder is copied beside the tests.
    /// </summary>
    static class Env
    {
        static Env()
        {
            settings.NLDataFolder = Path.Combine(Path.GetTempPath(), "NotifierLight.Tests." + Process.GetCurrentProcess().Id);
            settings.NLPlugDataFolder = Path.Combine(settings.NLDataFolder, "plugins");
        }

        /// <summary>
        /// No settings files, default options, the plug-ins loaded anew with no event source.
        /// </summary>
        public static void Reset(string settingsJson = null)
        {
            TakeQuit();
            if (Directory.Exists(settings.NLDataFolder)) Directory.Delete(settings.NLDataFolder, true);
            Directory.CreateDirectory(settings.NLDataFolder);
            if (settingsJson != null)
                File.WriteAllText(Path.Combine(settings.NLDataFolder, "settings.json"), settingsJson);
            NLInit.opt = new options();
            Plugins.Load();
        }

        /// <summary>
        /// The program's start; its tray window.
        /// </summary>
        public static MainForm Start()
        {
            TakeQuit();
            Program.Start();
            return (MainForm)Program.Context.MainForm;
        }

        /// <summary>
        /// The Application.Exit of an earlier start leaves a quit for the next message loop, which
        /// would end the next dialog or message box at once: a dialog of its own takes it.
        /// </summary>
        static void TakeQuit()
        {
            using (var flush = new Form { ShowInTaskbar = false, Opacity = 0 })
            {
                flush.Shown += (s, e) => flush.Close();
                flush.ShowDialog();
            }
        }

        public static string DataFile(string name)
        {
            return Path.Combine(settings.NLDataFolder, name);
        }

        /// <summary>
        /// A new pattern by name, as the property grid's drop-down makes it, with its colour set.
        /// </summary>
        public static LightSequence Pattern(string name, Color color)
        {
            var seq = (LightSequence)TypeDescriptor.GetConverter(typeof(LightSequence)).ConvertFromString(name);
            TypeDescriptor.GetProperties(seq)["Color"].SetValue(seq, color);
            return seq;
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds, at most the given time.
        /// </summary>
        public static bool Pump(Func<bool> condition, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The on-screen lamp's window, once it has been shown.
        /// </summary>
        public static Form Lamp()
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "ScreenBulb");
        }
    }

    /// <summary>
    /// A device that remembers every colour it is given.
    /// </summary>
    class RecordingDevice : IDevice
    {
        public readonly List<Color> Colors = new List<Color>();
        public string Id { get { return "Recorder"; } }
        public bool Connect() { return true; }
        public void Disconnect() { }

        public void SetColor(Color c)
        {
            lock (Colors) Colors.Add(c);
        }

        public Color Last
        {
            get { lock (Colors) return Colors.Count > 0 ? Colors[Colors.Count - 1] : Color.Empty; }
        }

        public bool Saw(Color c)
        {
            lock (Colors) return Colors.Any(x => x.ToArgb() == c.ToArgb());
        }

        public bool WaitFor(Color c, int ms = 5000)
        {
            return Env.Pump(() => Last.ToArgb() == c.ToArgb(), ms);
        }
    }
}
