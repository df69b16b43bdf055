/*
 * Composes plug-ins with MEF from the program's own assembly and a plugins folder, and keeps the
 * event-source and device factories it finds in one static instance. Load creates that instance
 * and must run before Loaded is used. StartEventPlugins creates and starts the event sources named
 * in the options. NewEventPlugin and RemoveEventPlugin add and drop sources at run time, keeping
 * the options, saved settings and event queue in step. The device methods discover devices across
 * all factories and connect one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using NotifierLight.LightSequences;

namespace NotifierLight
{
    public class Plugins
    {
        /// <summary>
        /// Set only by Load, so Loaded is null until Load has run.
        /// </summary>
        private static Plugins fLoaded;
        //EventPlugins
        [ImportMany(typeof(IEventPluginFactory))]
        public IEventPluginFactory[] Plugs { get; set; }


        //DevicePlugins
        [ImportMany(typeof(IDeviceFactory))]
        IDeviceFactory[] DeviceFactories { get; set; }

        public static Plugins Loaded { get { return fLoaded; } }

        public IEnumerable<EventPlugin> EventSources { get { return fActiveEventPlugins; } }
        
        public static void Load()
        {
            fLoaded = new Plugins();            
        }
        
        /// <summary>
        /// Holds the sources created in this process, in order of creation; LightThread reads it
        /// through EventSources.
        /// </summary>
        private List<EventPlugin> fActiveEventPlugins = new List<EventPlugin>();
        
        private Plugins()
        {            
            // The relative plugins path is resolved against the process's current directory.
            var catalog = new AggregateCatalog(
                    new AssemblyCatalog(GetType().Assembly),
                    new DirectoryCatalog(@".\plugins")                    
            );

            var container = new CompositionContainer(catalog);
            // Lets LightSequenceConverter fill the imports of objects it builds from this same
            // container; composition errors are swallowed, so such an object keeps its imports
            // unset.
            LightSequenceConverter.Compose = obj => 
            {
                try { System.ComponentModel.Composition.AttributedModelServices.ComposeParts(container, obj); }
                catch { }
            };
            
            try
            {
                
                System.ComponentModel.Composition.AttributedModelServices.ComposeParts(container, this);
                
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                // One message box is shown for each type that failed to load.
                foreach (System.Exception e in ex.LoaderExceptions)
                    System.Windows.Forms.MessageBox.Show(e.Message.ToString());
            }
            catch (TypeLoadException ex)
            {
                // Mono reports a plug-in type that does not load in this way.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

            // A plug-in that does not load fails the whole composition; the program's own patterns
            // and devices are then composed without the plug-ins, so the imports are never null.
            if (Plugs == null)
            {
                container = new CompositionContainer(new AssemblyCatalog(GetType().Assembly));
                System.ComponentModel.Composition.AttributedModelServices.ComposeParts(container, this);
            }
        }

        public void StartEventPlugins()
        {
            foreach (KeyValuePair<string, string> kvp in NLInit.opt.Sources)
            {
                // Sources are matched to factories by Name; an entry whose factory is not loaded
                // is skipped and stays in the options, and with duplicate names the first factory
                // wins.
                var plugin = Plugs.FirstOrDefault(p => p.Name == kvp.Value);
                if (plugin != null)
                {
                    var eventPlugin = new EventPlugin();
                    eventPlugin.ID = kvp.Key;
                    eventPlugin.Factory = plugin;
                    eventPlugin.Instance = plugin.CreateEventPlugin();
                    fActiveEventPlugins.Add(eventPlugin);
                    // Saved data for this ID is loaded before StartPlugin, so the plug-in starts
                    // with its stored settings.
                    NLInit.settings.LoadDatPlug(eventPlugin.ID, eventPlugin.Instance);
                    eventPlugin.Instance.StartPlugin();
                }
            }

        }
        public EventPlugin NewEventPlugin(IEventPluginFactory factory)
        {

            var eventPlugin = new EventPlugin();
            eventPlugin.Instance = factory.CreateEventPlugin();
            eventPlugin.Instance.StartPlugin();
            eventPlugin.Factory = factory;
            // A new Guid gives each source a distinct ID, so its "name.ID" event keys cannot clash
            // with another instance of the same factory.
            eventPlugin.ID = Guid.NewGuid().ToString();
            NLInit.opt.Sources.Add(eventPlugin.ID, eventPlugin.Factory.Name);
            fActiveEventPlugins.Add(eventPlugin);
            // The event queue is refreshed only after the source is in the active list and in the
            // options.
            NLInit.UpdateEventQueue();

            return eventPlugin;
        }

        public void RemoveEventPlugin(EventPlugin plugin)
        {
            plugin.Instance.StopPlugin();
            fActiveEventPlugins.Remove(plugin);
            NLInit.opt.Sources.Remove(plugin.ID);

            // Drops the plug-in's queued events ("name.ID") by their ".ID" suffix so none of them
            // remain current.
            NLInit.opt.EventQueue.RemoveAll(p => p.EndsWith("." + plugin.ID));
            NLInit.settings.RemoveDatPlug(plugin.ID);
            NLInit.UpdateEventQueue();
        }

        /// <summary>
        /// The query is deferred, so every enumeration calls DiscoverDevices on each factory again.
        /// </summary>
        public IEnumerable<IDevice> ListAllDevices()
        {
            return
                (from factory in DeviceFactories
                 from device in factory.DiscoverDevices()
                 select device);
        }

        //Gets any device that does not come from the on-screen LED factory
        private IDevice GetAnyRealDevice()
        {
            // Takes the first non-null device in factory order, skipping the on-screen LED
            // factory; it returns null if none is found.
            return ((from i in 
                         (from factory in DeviceFactories
                          where !(factory is ScreenLEDFormFactory)
                          from device in factory.DiscoverDevices()
                          select device)
                     where i != null
                     select i).FirstOrDefault());            
        }

        /// <summary>
        /// Trace: with allowAny true, ConnectFirstDevice on and real device A found, A is returned
        /// if it connects; otherwise ConnectDevice(false) tries each factory's device with the
        /// configured ID. Once a real device is found, the first pass always returns, so the other
        /// factories are not looped over. Without one, a factory whose configured device is missing
        /// or fails to connect is passed over for the next, and null comes back when none connects.
        /// </summary>
        public IDevice ConnectDevice(bool allowAny)
        {
            foreach (var factory in DeviceFactories)
            {
                // With ConnectFirstDevice on, any real device wins over the configured one; if
                // that device fails to connect, the configured one is tried instead.
                var any = (allowAny && NLInit.opt.ConnectFirstDevice) ? GetAnyRealDevice() : null;
                var dev = any ?? factory.GetDeviceById(NLInit.opt.LightDevice);
                if (dev != null)
                {
                    // The device's saved settings are loaded before Connect is tried.
                    NLInit.settings.LoadDatDevice(dev);
                    if (dev.Connect())
                        return dev;                    
                    if (any != null)
                        return ConnectDevice(false);
                }
            }
            return null;
        }
    }

}
