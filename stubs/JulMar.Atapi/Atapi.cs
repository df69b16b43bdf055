// Stand-in for JulMar.Atapi, the .NET wrapper of Windows' telephony service (TAPI), which NuGet
// does not serve and Linux does not have. It holds only what TapiEvents calls. The
// telephone's part is played by files: every file in the folder that TAPI_LINES names (by default
// tapi-lines in the temporary folder) is a line of that name, and a call state name written into
// the file of an open line (e.g. "echo Offering > /tmp/tapi-lines/Line1") is raised as its
// CallStateChanged.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace JulMar.Atapi
{
    public enum CallState
    {
        Unknown, Idle, Offering, Accepted, DialTone, Dialing, Ringback, Busy, SpecialInfo,
        Connected, Proceeding, OnHold, Conferenced, OnHoldPendingConference, OnHoldPendingTransfer, Disconnected
    }

    [Flags]
    public enum MediaModes
    {
        None = 0, Unknown = 0x2, Interactive = 0x4, AutomatedVoice = 0x8, DataModem = 0x10, G3Fax = 0x20,
        Tdd = 0x40, G4Fax = 0x80, DigitalData = 0x100, TeletexBCS = 0x200, VideotexBCS = 0x400,
        Telex = 0x800, MixedBCS = 0x1000, ADSI = 0x2000, VoiceView = 0x4000, Video = 0x8000
    }

    public class CallStateEventArgs : EventArgs
    {
        public CallStateEventArgs(CallState callState)
        {
            CallState = callState;
        }

        public CallState CallState { get; private set; }
    }

    public class TapiManager
    {
        public TapiManager(string appName)
        {
            Lines = new TapiLine[0];
        }

        /// <summary>
        /// The lines found when it was initialized.
        /// </summary>
        public TapiLine[] Lines { get; private set; }

        public bool Initialize()
        {
            var folder = Environment.GetEnvironmentVariable("TAPI_LINES") ?? Path.Combine(Path.GetTempPath(), "tapi-lines");
            Lines = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(f => new TapiLine(f)).ToArray() : new TapiLine[0];
            return true;
        }

        public void Shutdown()
        {
            foreach (var line in Lines) line.Dispose();
            Lines = new TapiLine[0];
        }

        public TapiLine GetLineByName(string name, bool ignoreCase)
        {
            return Lines.FirstOrDefault(l => string.Equals(l.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }
    }

    public class TapiLine : IDisposable
    {
        private readonly string fFile;
        private Timer fWatch;

        internal TapiLine(string file)
        {
            fFile = file;
        }

        public string Name { get { return Path.GetFileName(fFile); } }

        public event EventHandler<CallStateEventArgs> CallStateChanged;

        /// <summary>
        /// Watches the line's file for call states, ten times a second.
        /// </summary>
        public void Open(MediaModes mediaModes)
        {
            if (!File.Exists(fFile)) throw new InvalidOperationException("No line " + Name);
            fWatch = new Timer(s => ReadStates(), null, 0, 100);
        }

        private void ReadStates()
        {
            string[] states;
            try
            {
                states = File.ReadAllLines(fFile);
                if (states.Length == 0) return;
                File.WriteAllText(fFile, "");
            }
            catch (IOException) { return; }
            foreach (var state in states.Where(s => s.Trim() != ""))
            {
                CallState callState;
                var handler = CallStateChanged;
                if (Enum.TryParse(state.Trim(), true, out callState) && handler != null)
                    handler(this, new CallStateEventArgs(callState));
            }
        }

        public void Dispose()
        {
            if (fWatch != null) fWatch.Dispose();
            fWatch = null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
