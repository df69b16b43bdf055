/*
 * Keeps named settings for a light sequence and tracks each device it is running on, so that
 * changing a setting rebuilds the sequence and restarts it on those devices. Start builds a fresh
 * sequence for each call and records it with its device. It returns a stop delegate that
 * unregisters the entry before stopping it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace NotifierLight.LightSequences
{
    abstract class BaseSequence : LightSequence
    {
        private List<RunningSeq> runningSequences = new List<RunningSeq>();

        public BaseSequence()
        {

        }

        protected abstract ILightSequence BuildSequence();

        private Dictionary<string, object> Propertys = new Dictionary<string, object>();

        public override StopSequenceDelegate Start(IDevice targetDevice)
        {
            var seq = BuildSequence();

            var result = new RunningSeq()
            {
                Device = targetDevice,
                Stop = seq.Start(targetDevice)
            };

            lock (runningSequences)
                runningSequences.Add(result);

            return delegate()
            {
                lock (runningSequences)
                    runningSequences.Remove(result);

                result.Stop();
            };
        }

        /// <summary>
        /// A name that was never set gives aDefault, and a stored value of another type fails the
        /// cast.
        /// </summary>
        protected T Get<T>(string aPropName, T aDefault)
        {
            if (Propertys.ContainsKey(aPropName))
                return (T)Propertys[aPropName];
            else
                return aDefault;
        }

        /// <summary>
        /// An unset name is compared against default(T), so storing a value equal to default(T)
        /// does nothing. Each running entry has its Stop field replaced under the lock, so the
        /// delegate from Start then stops the rebuilt sequence.
        /// </summary>
        protected void Set<T>(string aPropName, T value)
        {
            if (Object.Equals(Get<T>(aPropName, default(T)), value))
                return;

            Propertys[aPropName] = value;
            lock (runningSequences)
            {
                foreach (var c in runningSequences)
                {
                    c.Stop();
                    c.Stop = BuildSequence().Start(c.Device);
                }
            }
        }

        private class RunningSeq
        {
            public IDevice Device;
            public StopSequenceDelegate Stop;
        }
    }
}
