/*
 * Persists NotifierLight data as JSON under the roaming AppData NotifierLight folder:
 * settings.json for the main options wrapped in xmlsettings, one file per plugin in the plugins
 * subfolder, and devices.json mapping device Id to that device's settings. Two contract resolvers
 * use the Browsable attribute to choose which properties are written: plugins write everything not
 * marked Browsable(false), while devices write only properties marked Browsable(true). Device
 * saves read the whole devices.json through GetDeviceSettings, replace one entry and write the map
 * back. Load and save failures are reported by message box, logged, or ignored, and are not thrown
 * to the caller.
 */
namespace NotifierLight
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System.Windows.Forms;
    using log4net;

    public class settings
    {
        /// <summary>
        /// Skips only properties marked Browsable(false); properties without the attribute are
        /// written. ShouldSerialize governs writing only, so Populate still reads hidden properties
        /// that are present in a file.
        /// </summary>
        private class PluginContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var attr = member.GetCustomAttributes(true).OfType<BrowsableAttribute>().FirstOrDefault();
                if (attr != null && !attr.Browsable)
                {
                    property.ShouldSerialize = obj => false;
                }
                return property;
            }
        }
        /// <summary>
        /// Opt-in: a property is written only when it carries Browsable(true); one with no
        /// Browsable attribute is left out.
        /// </summary>
        private class DeviceContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var attr = member.GetCustomAttributes(true).OfType<BrowsableAttribute>().FirstOrDefault();
                property.ShouldSerialize = obj => attr != null && attr.Browsable;
                return property;
            }
        }

        /// <summary>
        /// The logger is named after MainForm, so messages from this class appear under that logger
        /// name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(MainForm));
        /// <summary>
        /// Computed once when the type is first used; NLPlugDataFolder is built from NLDataFolder.
        /// </summary>
        public static string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static string NLDataFolder = Path.Combine(AppDataFolder, "NotifierLight");
        public static string NLPlugDataFolder = Path.Combine(NLDataFolder, "plugins");

        /// <summary>
        /// Returns the parsed wrapper, or null both after a parse failure, once exit has been
        /// requested, and when the file is missing, so callers must handle null.
        /// </summary>
        public xmlsettings LoadDat()
        {
            if (File.Exists(Path.Combine(NLDataFolder, "settings.json")))
            {
                try
                {
                    return JsonConvert.DeserializeObject<xmlsettings>(File.ReadAllText(Path.Combine(NLDataFolder, "settings.json")));
                }
                catch (Exception)
                {
                    MessageBox.Show("Error on serializing settings.json");
                    Application.Exit();
                    return null;
                }
            }
            // When the file is missing, a default options object is written so the next start
            // finds a file, but null is returned instead of those defaults.
            MessageBox.Show(NLDataFolder + "\\settings.json not found. Loading defaults!", "Load settings.json", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            this.SaveDat(new options());
            return null;
        }

        public void SaveDat(options opt)
        {
            // Wrapping opt gives the root shape LoadDat expects; the default contract applies, so
            // Browsable is ignored and JsonIgnore is honoured.
            var json = JsonConvert.SerializeObject(new xmlsettings() { options = opt }, Formatting.Indented);
            // The folder is created before writing; WriteAllText replaces the whole file, and IO
            // errors are not caught here.
            if (!Directory.Exists(NLDataFolder)) Directory.CreateDirectory(NLDataFolder);
            File.WriteAllText(Path.Combine(NLDataFolder, "settings.json"), json);
        }

        /// <summary>
        /// Populate fills the caller's existing object in place, so properties absent from the file
        /// keep their current values; a missing file leaves obj unchanged without any message.
        /// </summary>
        public void LoadDatPlug(string name, object obj)
        {
            if (File.Exists(Path.Combine(NLPlugDataFolder, name + ".json")))
            {
                try
                {
                    using (StreamReader file = new StreamReader(Path.Combine(NLPlugDataFolder, name + ".json")))
                    {
                        JsonSerializer ser = new JsonSerializer();
                        ser.ContractResolver = new PluginContractResolver();
                        ser.Populate(file, obj);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Could not load settings for PlugIn: " + name);
                }
            }
        }

        /// <summary>
        /// The name becomes the file name, so name "Mail" is written to plugins\Mail.json, fully
        /// replacing that file.
        /// </summary>
        public void SaveDatPlug(string name, object obj)
        {
            try
            {
                if (!Directory.Exists(NLPlugDataFolder)) Directory.CreateDirectory(NLPlugDataFolder);
                using (StreamWriter file = new StreamWriter(Path.Combine(NLPlugDataFolder, name + ".json")))
                {
                    JsonSerializer ser = new JsonSerializer();
                    ser.ContractResolver = new PluginContractResolver();
                    ser.Formatting = Formatting.Indented;
                    ser.Serialize(file, obj);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Could not save settings for PlugIn: " + name);
            }
        }

        public void RemoveDatPlug(string name)
        {
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(NLPlugDataFolder, name + ".json"));
        }

        /// <summary>
        /// A parse error yields an empty map, so a damaged devices.json counts as having no saved
        /// devices; an IO error, as with a locked file, throws, so a save does not overwrite it.
        /// </summary>
        private Dictionary<string, JObject> GetDeviceSettings()
        {
            try
            {
                if (File.Exists(Path.Combine(NLDataFolder, "devices.json")))
                {
                    using (StreamReader file = new StreamReader(Path.Combine(NLDataFolder, "devices.json")))
                    {
                        JsonSerializer ser = new JsonSerializer();
                        ser.ContractResolver = new DeviceContractResolver();
                        // Entries are kept as raw JObjects, so other devices' settings can be
                        // written back unchanged without knowing their types.
                        Dictionary<string, JObject> devices = new Dictionary<string, JObject>();
                        ser.Populate(file, devices);
                        return devices;
                    }
                }
            } 
            catch (IOException) { throw; }
            catch { }
            // Reached when the file does not exist or when parsing failed.
            return new Dictionary<string, JObject>();
        }

        /// <summary>
        /// Fills obj from its entry in devices.json, looked up by obj.Id; every exception is
        /// swallowed, including an IOException rethrown by GetDeviceSettings, so on failure obj
        /// keeps its current values.
        /// </summary>
        public void LoadDatDevice(IDevice obj)
        {
            try
            {
                Dictionary<string, JObject> devices = GetDeviceSettings();
                if (devices.ContainsKey(obj.Id))
                {
                    using (JsonReader reader = devices[obj.Id].CreateReader())
                    {
                        JsonSerializer ser = new JsonSerializer();
                        ser.ContractResolver = new DeviceContractResolver();
                        ser.Populate(reader, obj);
                    }
                }
            }
            catch (Exception)
            { }
        }

        public void SaveDatDevice(IDevice obj)
        {
            // Reconfigures log4net from the application's XML configuration on every save, before
            // the log.Debug below can run.
            log4net.Config.XmlConfigurator.Configure();
            try
            {
                JsonSerializer ser = new JsonSerializer();
                ser.ContractResolver = new DeviceContractResolver();
                ser.Formatting = Formatting.Indented;
                // An IOException here skips the rewrite, while a parse error yields an empty map,
                // so the rewritten file then holds only this device.
                Dictionary<string, JObject> devices = this.GetDeviceSettings();
                // Serializing through ser applies the device resolver, so only Browsable(true)
                // properties are stored. Example: with entries A and B on disk, saving B keeps A's
                // JObject and replaces B's.
                devices[obj.Id] = JObject.FromObject(obj, ser);
                // NLDataFolder is not created here; if it is missing, the writer throws and the
                // catch below logs it. The writer truncates the file before the whole map is
                // written.
                using (StreamWriter file = new StreamWriter(Path.Combine(NLDataFolder, "devices.json")))
                {
                    ser.Serialize(file, devices);
                }
            }
            catch (Exception exc)
            {
                // Failures are logged only at Debug level; the caller is not told that the save
                // failed.
                log.Debug(exc.Message);
            }
        }
    }
}
