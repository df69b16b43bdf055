using System.Collections.Generic;
using System.Linq;

namespace NotifierLight
{
    /// <summary>
    /// The options and settings in use, and the on/off state of every event key ("name.pluginID"
    /// or one of the core keys).
    /// </summary>
    public static class NLInit
    {
        public const string DoNotDisturb = "NLCore.DoNotDisturb";
        public const string Lighttest = "NLCore.Lighttest";
        public const string Default = "NLCore.Default";

        public static options opt = new options();
        public static settings settings = new settings();

        private static Dictionary<string, bool> fEvents = new Dictionary<string, bool>();

        public static void SetCurrentEvent(string key, bool isOn)
        {
            lock (fEvents)
                fEvents[key] = isOn;
        }

        /// <summary>
        /// The first key of the EventQueue that is on; NLCore.Default when none is.
        /// </summary>
        public static string GetCurrentEvent()
        {
            lock (fEvents)
            {
                bool isOn;
                return opt.EventQueue.FirstOrDefault(k => fEvents.TryGetValue(k, out isOn) && isOn) ?? Default;
            }
        }

        /// <summary>
        /// Appends the core keys and the events of the active sources that the queue lacks.
        /// </summary>
        public static void UpdateEventQueue()
        {
            var keys = new List<string> { DoNotDisturb, Lighttest, Default };
            if (Plugins.Loaded != null)
                keys.AddRange(from p in Plugins.Loaded.EventSources
                              from ev in p.Instance.GetEvents()
                              select ev.Name + "." + p.ID);
            lock (fEvents)
                opt.EventQueue.AddRange(keys.Where(k => !opt.EventQueue.Contains(k)).ToList());
        }
    }
}
