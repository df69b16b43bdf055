/*
 * Raises one "Process" event that is on or off depending on whether a named process is running.
 * StartPlugin starts a timer that calls TimerTick at once and then every second. Each tick looks
 * the name up among the running processes and compares the result with CheckActive. The name and
 * the mode live in static fields, so every PlugMain shares them. StopPlugin disposes the timer
 * that StartPlugin created, so it must come after it.
 */
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace NotifierLight
{
    public class PlugMain : IEventPlugin
    {
        //monitoring
        Timer timer;

        [Category("Process")]
        public LightSequence PlugProcess
        {
            // The light sequence is stored on the event itself, so the host's sequence and the
            // event's sequence are one value.
            set { ProcessEvent.Sequence = value; }
            get { return ProcessEvent.Sequence; }
        }

        private Event ProcessEvent = new Event("Process");

        public void StartPlugin()
        {
            // A due time of 0 runs the first check right away instead of after the first second.
            timer = new Timer(TimerTick, null, 0, 1000);
        }

        public void StopPlugin()
        {
            timer.Dispose();
            timer = null;
        }

        public void TimerTick(object obj)
        {
            // Equal values turn the event on: with CheckActive true it lights while the process
            // runs, and with it false while no process of that name runs. Reading MonitoredProcess
            // here also refreshes the drop-down list on every tick.
            ProcessEvent.IsOn = CheckActive == IsRunning(MonitoredProcess) ? true : false;
        }

        public bool IsRunning(string procname)
        {
            if (Process.GetProcessesByName(procname).Length > 0) return true;
            else return false;
        }

        public static string process = "";
        [Description("Choose the process to monitor")]
        [TypeConverter(typeof(ArrayDropDown))]
        [DefaultValue("")]
        [Category("Process")]
        public string MonitoredProcess
        {
            get
            {
                // Reading the property refreshes the drop-down with the sorted, de-duplicated
                // names of the processes running right now; a process that ends meanwhile has
                // no name, and the list stays as it was.
                try
                {
                    ArrayDropDown.values =
                        (from O in Process.GetProcesses()
                         orderby O.ProcessName
                         select O.ProcessName).Distinct().ToArray();
                }
                catch (System.InvalidOperationException) { }

                return process;
            }

            set
            {
                process = value;
            }
        }

        public static bool checkActive = true;
        [Description("True checks whether a process is running. False check wheter it's not.")]
        [Category("Process")]
        public bool CheckActive
        {
            get
            {
                return checkActive;
            }

            set
            {
                checkActive = value;
            }
        }

        #region IEventPlugIn Members

        public IEnumerable<Event> GetEvents()
        {
            yield return ProcessEvent;
        }
        #endregion
    }
}
