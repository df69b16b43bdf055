/*
 * Groups a plugin's string ID with an IEventPlugin instance and an IEventPluginFactory, all
 * readable and writable with no checks.
 */
using Newtonsoft.Json;

namespace NotifierLight
{
    public class EventPlugin
    {
        string _id;
        IEventPlugin _plugin;
        IEventPluginFactory _plugin_factory;

        public string ID {
            get { return _id; }
            set {_id = value; } 
        }

        /// <summary>
        /// Instance and Factory are set separately, so either may be null until assigned.
        /// </summary>
        public IEventPlugin Instance {
            get { return _plugin; }
            set { _plugin = value; }
        }

        public IEventPluginFactory Factory
        {
            get { return _plugin_factory; }
            set { _plugin_factory = value; }
        }


    }
}
