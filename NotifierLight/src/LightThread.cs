/*
 * Drives one device from a background thread: every 50 ms it polls each loaded event source and
 * records its events through NLInit. It then picks the sequence for NLInit's current event and
 * keeps it running until that choice changes. SetSequence holds the running sequence's stop
 * delegate, so each switch stops the old sequence before the next one starts.
 */
using System;
using System.Drawing;
using System.Threading;
using NotifierLight.LightSequences;

namespace NotifierLight
{
    public class LightThread
    {

        private const int _threadwait = 50;

        private IDevice fDevice;
        private Thread fThread;

        StopSequenceDelegate fStopCurSequence;

        public LightThread(IDevice device)
        {
            fStopCurSequence = null;
            fDevice = device;            
            fThread = new Thread(new ThreadStart(Run));
            // As a background thread it does not keep the process alive once the foreground
            // threads end.
            fThread.IsBackground = true;
            fThread.Name = "LightThread";
        }

        public void Start()
        {
            fThread.Start();
        }

        public void Stop()
        {
            // Abort raises ThreadAbortException inside Run, whose handler stops the running
            // sequence; the runtime raises the exception again after that handler, so the loop
            // ends.
            fThread.Abort();
        }


        private void CheckEvents()
        {
            // An exception from any plug-in is swallowed, so polling goes on; events recorded
            // before the failure stay recorded.
            try
            {
                foreach (var p in Plugins.Loaded.EventSources)
                {
                    foreach (Event ev in p.Instance.GetEvents())
                    {
                        // Events are keyed as "name.ID"; for example, event "Mail" from a source
                        // with ID "abc" becomes "Mail.abc", the form GetCurrentSequence matches
                        // against.
                        NLInit.SetCurrentEvent(ev.Name + "." + p.ID, ev.IsOn);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// One static test sequence is shared by all threads; the lambda handed to the Builder
        /// turns the Lighttest event off again.
        /// </summary>
        static ILightSequence LightTestSequence = new LightSequences.Builder(1, () => NLInit.SetCurrentEvent(NLInit.Lighttest, false))
                .Blink(Color.Blue)
                .Blink(Color.Red)
                .Blink(Color.Lime)
                .Blink(Color.Yellow)
                .Build();

        private ILightSequence GetCurrentSequence()
        {
            var et = NLInit.GetCurrentEvent();
            // The three reserved event names map to configured or test sequences before any
            // plug-in event is searched.
            switch (et)
            {
                case NLInit.DoNotDisturb:
                    return NLInit.opt.PauseLight;
                case NLInit.Default:
                    return NLInit.opt.DefaultLight;
                case NLInit.Lighttest:
                    return LightTestSequence;

            }
            foreach (var p in Plugins.Loaded.EventSources)
            {
                foreach (var ev in p.Instance.GetEvents())
                {
                    if (et == ev.Name + "." + p.ID)
                    {
                        return ev.Sequence;
                    }
                }
            }

            // An event matching no active source, such as one from a removed plug-in, falls back
            // to the default light.
            return NLInit.opt.DefaultLight;
        }

        private void Run()
        {
            for (; ; )
            {
                try
                {
                    Thread.Sleep(_threadwait);
                    CheckEvents();
                    var seq = GetCurrentSequence();
                    SetSequence(seq);
                    // The loop holds while the same sequence object comes back, because == on an
                    // interface type compares references.
                    while (seq == GetCurrentSequence())
                    {
                        Thread.Sleep(_threadwait);
                        CheckEvents();
                    }
                }
                catch (ThreadAbortException)
                {
                    SetSequence(null); //Stop the current Sequence
                }
            }
        }

        /// <summary>
        /// The old sequence is stopped first, so two sequences never drive the device at once;
        /// passing null only stops the running one.
        /// </summary>
        public void SetSequence(ILightSequence seq)
        {
            if (fStopCurSequence != null) fStopCurSequence(); //Stop the running one
            if (seq != null)
                fStopCurSequence = seq.Start(fDevice); //Run the new one
            else
                fStopCurSequence = null;
        }
    }


}
