using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using Newtonsoft.Json;

namespace NotifierLight
{
    /// <summary>
    /// Stops a running light sequence.
    /// </summary>
    public delegate void StopSequenceDelegate();

    /// <summary>
    /// A lamp that shows one colour at a time.
    /// </summary>
    public interface IDevice
    {
        string Id { get; }
        bool Connect();
        void Disconnect();
        void SetColor(Color c);
    }

    /// <summary>
    /// Finds the devices of one kind; every implementer is exported to Plugins.
    /// </summary>
    [InheritedExport]
    public interface IDeviceFactory
    {
        IEnumerable<IDevice> DiscoverDevices();
        IDevice GetDeviceById(string id);
    }

    public interface ILightSequence
    {
        StopSequenceDelegate Start(IDevice targetDevice);
    }

    /// <summary>
    /// A light pattern chosen by name in a property grid and kept by name and settings in the JSON files.
    /// </summary>
    [TypeConverter(typeof(LightSequenceConverter))]
    [JsonConverter(typeof(LightSequenceConverter.Json))]
    public abstract class LightSequence : ILightSequence
    {
        public abstract string Name { get; }
        public abstract StopSequenceDelegate Start(IDevice targetDevice);
    }

    /// <summary>
    /// Creates one light pattern; every implementer is exported to LightSequenceConverter.
    /// </summary>
    [InheritedExport]
    public interface ILightSequenceFactory
    {
        LightSequence CreateSequence();
    }

    public interface IPluginMetadata
    {
        string Name { get; }
        string Description { get; }
        string Author { get; }
        string Version { get; }
    }

    public interface IPluginImageMetadata
    {
        Image Icon { get; }
    }

    /// <summary>
    /// The metadata of the patterns built into NotifierLight.
    /// </summary>
    public abstract class InternalPlugin : IPluginMetadata
    {
        public string Name { get { return GetType().Name; } }
        public string Description { get { return "Built-in light pattern"; } }
        public string Author { get { return "NotifierLight"; } }
        public string Version { get { return GetType().Assembly.GetName().Version.ToString(); } }
    }

    /// <summary>
    /// Creates event sources; every implementer is exported to Plugins.
    /// </summary>
    [InheritedExport]
    public interface IEventPluginFactory : IPluginMetadata
    {
        bool AllowMultipleInstances { get; }
        IEventPlugin CreateEventPlugin();
    }

    public interface IEventPlugin
    {
        IEnumerable<Event> GetEvents();
        void StartPlugin();
        void StopPlugin();
    }

    /// <summary>
    /// One event of an event source: while IsOn, its Sequence may play.
    /// </summary>
    public class Event
    {
        public Event(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsOn { get; set; }
        public LightSequence Sequence { get; set; } = LightSequences.None.Instance;
    }
}
