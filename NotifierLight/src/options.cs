/*
 * Holds the application's user settings as plain properties whose component-model attributes drive
 * a property-grid editor: Category and Description group and label them, DefaultValue marks the
 * initial value, Browsable hides some, and Editor picks custom editors. Most properties only read
 * and write a backing field whose initializer matches the DefaultValue attribute. AdvancedMode
 * raises AdvancedModeChanged on a real change, and PauseHotkey asks the running MainForm to update
 * its hotkey. StartWithWindows has no field: it reads and writes the current user's Run registry
 * key and is left out of JSON. xmlsettings wraps one options instance as the root object written
 * to settings.json.
 */
namespace NotifierLight
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Reflection;
    using Microsoft.Win32;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using Newtonsoft.Json;

    public class options
    {
        /// <summary>
        /// Backing field for AdvancedMode; it should change only through that setter so
        /// AdvancedModeChanged is raised.
        /// </summary>
        private bool fAdvancedMode;

        /// <summary>
        /// The EventQueueEx editor edits the list through the property grid; the setter stores the
        /// given list reference itself, so later changes to the caller's list show here.
        /// </summary>
        [Browsable(true)]
        [Editor(typeof(EventQueueEx), typeof(UITypeEditor))]
        [Description("Show and change the EventQueue. Changes here need a restart of NotifierLight!")]
        public List<string> EventQueue
        {
            get
            {
                return eventQueue;
            }
            set
            {
                eventQueue = value;
            }
        }

        /// <summary>
        /// ReadOnly only blocks editing in the property grid; code can still assign through the
        /// setter, and the DefaultValue matches the field initializer.
        /// </summary>
        [Description("Device path of the selected device (readonly)")]
        [DefaultValue("No device selected!")]
        [ReadOnly(true)]
        [Category("Device")]
        public string LightDevice
        {
            get
            {
                return lightDevice;
            }
            set
            {
                lightDevice = value;
            }
        }

        [DefaultValue(true)]
        [Description("Show current color in TNA icon")]
        public bool TNAColorStatus
        {
            get
            {
                return tNAColorStatus;
            }
            set
            {
                tNAColorStatus = value;
            }
        }

        [Category("Startup")]
        [DefaultValue(true)]
        [Description("Show the NotifierLight splash screen on startup")]
        public bool ShowSplashScreen
        {
            get
            {
                return showSplashScreen;
            }
            set
            {
                showSplashScreen = value;
            }
        }

        [DefaultValue(true)]
        [Description("Connects the first found device (not ScreenBulb)")]
        [Category("Startup")]
        public bool ConnectFirstDevice
        {
            get
            {
                return connectFirstDevice;
            }
            set
            {
                connectFirstDevice = value;
            }
        }

        [Description("Pass through a four color light test on startup")]
        [Category("Startup")]
        [DefaultValue(true)]
        public bool LightTestOnStartup
        {
            get
            {
                return lightTestOnStartup;
            }
            set
            {
                lightTestOnStartup = value;
            }
        }

        /// <summary>
        /// Browsable(false) only hides this from the property grid; settings.json is written with
        /// JsonConvert's default contract, so hidden properties such as this one are still saved.
        /// </summary>
        [DefaultValue(false)]
        [Category("General")]
        [Description("Activate advanced settings")]
        [Browsable(false)]
        public bool AdvancedMode
        {
            get
            {
                return this.fAdvancedMode;
            }
            set
            {
                // Comparing first means assigning the current value raises nothing; the event
                // fires only when the flag actually flips.
                if (value != this.fAdvancedMode)
                {
                    this.fAdvancedMode = value;
                    // The event delegate is null while nobody has subscribed, so it is checked
                    // before invoking.
                    if (this.AdvancedModeChanged != null)
                        this.AdvancedModeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// No range check: zero or negative counts are stored as given, here and in PulseCount.
        /// </summary>
        [Browsable(false)]
        [Category("General")]
        [DefaultValue(1)]
        public int BlinkCount
        {
            get
            {
                return this.blinkCount;
            }
            set
            {
                this.blinkCount = value;
            }
        }

        [Category("General")]
        [Browsable(false)]
        [DefaultValue(1)]
        public int PulseCount
        {
            get
            {
                return this.pulseCount;
            }
            set
            {
                this.pulseCount = value;
            }
        }

        /// <summary>
        /// The default is expressed as a type plus the string "None", while the field itself starts
        /// at None.Instance.
        /// </summary>
        [DisplayName("Available Light")]
        [Description("Set the light type for the Available Light")]
        [Category("Defaults")]
        [DefaultValue(typeof(NotifierLight.LightSequences.None), "None")]
        public LightSequence DefaultLight
        {
            get
            {
                return this.defaultLight;
            }
            set
            {
                this.defaultLight = value;
            }
        }

        [DisplayName("Do-Not-Disturb Light")]
        [Description("Set the light type for the Do-Not-Disturb Light")]
        [DefaultValue(typeof(NotifierLight.LightSequences.None), "None")]
        [Category("Defaults")]
        public LightSequence PauseLight
        {
            get
            {
                return this.pauseLight;
            }
            set
            {
                this.pauseLight = value;
            }
        }

        [Editor(typeof(ShortcutKeysEditor), typeof(ShortcutKeysEditor))]
        [DisplayName("Do-Not-Disturb Hotkey")]
        [Category("Defaults")]
        [Description("Set a systemwide hotkey for the Do-Not-Disturb Light")]
        public System.Windows.Forms.Keys PauseHotkey
        {
            get
            {
                return this.fPauseHotkey;
            }
            set
            {
                // Only a changed key is stored and forwarded, so setting the same hotkey again
                // does not ask the form to update.
                if (value != this.fPauseHotkey)
                {
                    this.fPauseHotkey = value;
                    // While Program.Context is null or its main form is not a MainForm, as when
                    // settings are loaded before the form exists, the key is only stored and no
                    // update is requested.
                    if ((Program.Context != null) && Program.Context.MainForm is MainForm)
                        ((MainForm)Program.Context.MainForm).UpdatePauseHotkey();
                }
            }
        }

        /// <summary>
        /// JsonIgnore keeps this out of settings.json; the Run registry key holds the only copy of
        /// this setting.
        /// </summary>
        [JsonIgnore]
        [Category("Startup")]
        [DefaultValue(false)]
        [Description("Start NotifierLight with Windows")]
        public bool StartWithWindows
        {
            get
            {
                // CreateSubKey opens the Run key for writing and creates it if absent, so even
                // reading the property can create the key.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run\");
                if (key == null)
                    return false;
                using (key)
                    return Convert.ToString(key.GetValue("NotifierLight", "")) == string.Format("\"{0}\"", Assembly.GetEntryAssembly().Location);
            }
            set
            {
                // The setter reads the getter first, so enabling an already matching entry writes
                // nothing, and disabling returns early when no matching entry exists, which keeps
                // DeleteValue from running on a missing value.
                if (StartWithWindows == value)
                    return;

                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run\");
                if (key == null)
                    return;

                using (key)
                {
                    // Enabling overwrites any existing NotifierLight value with the quoted path of
                    // the current entry assembly.
                    if (value)
                        key.SetValue("NotifierLight", string.Format("\"{0}\"", Assembly.GetEntryAssembly().Location));
                    else
                        key.DeleteValue("NotifierLight");
                }
            }
        }

        /// <summary>
        /// Hidden from the property grid but, like the other hidden properties, still written to
        /// settings.json.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, string> Sources
        {
            get
            {
                return sources;
            }
            set
            {
                sources = value;
            }
        }

        // Fields
        private List<string> eventQueue = new List<string>();
        /// <summary>
        /// The initializers supply the defaults; since Json.NET builds options through the default
        /// constructor, any property missing from settings.json keeps its value here.
        /// </summary>
        private string lightDevice = "No device selected!";
        private bool tNAColorStatus = true;
        private bool showSplashScreen = true;
        private bool connectFirstDevice = true;
        private bool lightTestOnStartup = true;
        private int blinkCount = 1;
        private int pulseCount = 1;
        private LightSequence defaultLight = NotifierLight.LightSequences.None.Instance;
        private LightSequence pauseLight = NotifierLight.LightSequences.None.Instance;
        private System.Windows.Forms.Keys fPauseHotkey = System.Windows.Forms.Keys.None;
        private Dictionary<string, string> sources = new Dictionary<string, string>();
        /// <summary>
        /// Raised by the AdvancedMode setter after the flag has changed.
        /// </summary>
        public event EventHandler AdvancedModeChanged;
    }

    /// <summary>
    /// Root object of settings.json, so the file holds a single top-level "options" member.
    /// </summary>
    public class xmlsettings
    {
        private options fOptions;

        // Properties
        public options options
        {
            get
            {
                return this.fOptions;
            }
            set
            {
                this.fOptions = value;
            }
        }
    }
}
