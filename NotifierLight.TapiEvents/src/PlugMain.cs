/*
 * Drives two light events from the call state of one TAPI line. StartPlugin initializes the shared
 * TapiManager. If a device name has been set through TapiDevice, it opens that line and subscribes
 * CallState_Changed, which switches the Incoming and Connected events on or off. The manager, line
 * and device name are static, so every instance shares them, and StopPlugin shuts them down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JulMar.Atapi;
using log4net;

namespace NotifierLight
{
    public class PlugMain : IEventPlugin
    {
        static readonly ILog log =
   LogManager.GetLogger(typeof(PlugMain));

        public static TapiManager tapi = new TapiManager("setparent");
        public static TapiLine tapi_line;
        /// <summary>
        /// An empty name means no line is opened. StartPlugin reads this value, so it must be set
        /// through TapiDevice before the plug-in starts.
        /// </summary>
        public static string tapiDevice = "";


        #region IEventPlugin Members

        public void StartPlugin()
        {
            // Loads the log4net settings from the application configuration before anything is
            // logged.
            log4net.Config.XmlConfigurator.Configure(); 
            tapi.Initialize();
            if (tapiDevice != "")
            {
                tapi_line = tapi.GetLineByName(tapiDevice, true);
                try
                {
                    // Requests all of these media modes at once, so the line is not limited to
                    // voice calls.
                    tapi_line.Open(MediaModes.Unknown | MediaModes.Interactive | MediaModes.AutomatedVoice | MediaModes.G3Fax | MediaModes.G4Fax | MediaModes.DataModem | MediaModes.TeletexBCS | MediaModes.VideotexBCS | MediaModes.Telex | MediaModes.MixedBCS | MediaModes.ADSI | MediaModes.VoiceView | MediaModes.Tdd | MediaModes.DigitalData | MediaModes.Video);
                    // The handler is attached only after Open succeeds; if Open throws, or no line
                    // has that name, the plug-in keeps running without any call events, and the
                    // failure is logged.
                    tapi_line.CallStateChanged += new EventHandler<CallStateEventArgs>(CallState_Changed);
                }
                catch (Exception exc)
                {
                    log.Error("Could not open the TAPI line " + tapiDevice, exc);
                }
            }
        }

        public void StopPlugin()
        {
            // The manager is shut down before the line is disposed. Any exception from Dispose is
            // swallowed, including the one raised when no line was opened and tapi_line is still
            // null, so stopping does not fail at this step.
            tapi.Shutdown();
            try
            {
                tapi_line.Dispose();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Each event is created once per plug-in instance and handed out by GetEvents. The TAPI
        /// handler only toggles IsOn on these same objects.
        /// </summary>
        private Event IncomingCallEvent = new Event("IncomingCall");
        private Event ConnectedCallEvent = new Event("ConnectedCall");

        private void CallState_Changed(object sender, JulMar.Atapi.CallStateEventArgs e)
        {
            log.Debug("[TAPI State] " + e.CallState.ToString());
            System.Diagnostics.Debug.WriteLine("[State] " + e.CallState.ToString());
            // At most one event is on after any state. Offering or DialTone lights Incoming,
            // Connected switches to Connected, and every other state, Disconnected included, turns
            // both off. For example, an answered call goes Offering (Incoming on) and then
            // Connected (Incoming off, Connected on).
            switch (e.CallState)
            {
                case CallState.Offering:
                case CallState.DialTone:
                    IncomingCallEvent.IsOn = true;
                    ConnectedCallEvent.IsOn = false;
                    break;
                case CallState.Connected:
                    ConnectedCallEvent.IsOn = true;
                    IncomingCallEvent.IsOn = false;
                    break;
                case CallState.Disconnected:
                    IncomingCallEvent.IsOn = false;
                    ConnectedCallEvent.IsOn = false;
                    break;
                default:
                    IncomingCallEvent.IsOn = false;
                    ConnectedCallEvent.IsOn = false;
                    break;
            }
        }

        #endregion


        #region Options
        /// <summary>
        /// Reads and writes go straight to the event's Sequence, so an edit in the options changes
        /// the event object itself.
        /// </summary>
        [Description("Light settings for Incoming Call and Dialing")]
        [Category("Tapi Events")]
        public LightSequence IncomingCall
        {
            get
            {
                return IncomingCallEvent.Sequence;
            }
            set
            {
                IncomingCallEvent.Sequence = value;
            }
        }

        [Category("Tapi Events")]
        [Description("Light settings for Connected Call")]
        public LightSequence ConnectedCall
        {
            get
            {
                return ConnectedCallEvent.Sequence;
            }
            set
            {
                ConnectedCallEvent.Sequence = value;
            }
        }

        [Category("Tapi Events")]
        [Description("Choose the tapi device to monitor")]
        [DefaultValue("")]
        [TypeConverter(typeof(ArrayDropDown))]
        public string TapiDevice
        {
            get
            {
                // Each read refreshes the drop-down's static list with the lines the manager
                // currently reports, so the offered choices follow the installed TAPI lines.
                ArrayDropDown.values = tapi.Lines;
                return tapiDevice;
            }
            set
            {
                // The name is only stored. A line that is already open is not changed until
                // StartPlugin runs again.
                tapiDevice = value;
            }
        }

        #endregion

        public IEnumerable<Event> GetEvents()
        {
            // Yields the same two instances on every call, in this fixed order.
            yield return IncomingCallEvent;
            yield return ConnectedCallEvent;
        }
    }
}
