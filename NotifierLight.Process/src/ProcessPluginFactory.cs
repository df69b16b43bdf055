/*
 * Describes the Process plugin to the host and creates its instances. The metadata properties
 * return fixed strings, and Browsable(false) hides them from property grids. The icon is a bitmap
 * read from the embedded resource named "process" when the factory is constructed.
 * CreateEventPlugin returns a new PlugMain on each call.
 */
using System;
using System.Drawing;
using System.Reflection;


namespace NotifierLight
{
    class ProcessPluginFactory : IPluginMetadata, IPluginImageMetadata, IEventPluginFactory
    {
        #region IPluginMetadata Members
        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Name
        {
            get { return "Process"; }
        }
        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Description
        {
            get { return "Check whether a process is running or not"; }
        }
        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Author
        {
            get { return "Alex Example"; }
        }
        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Version
        {
            get { return "1.0"; }
        }
        #endregion

        #region IPluginImageMetadata Members
        [System.ComponentModel.Browsable(false)]
        Image IPluginImageMetadata.Icon
        {
            get { return plugIn_Image; }
        }

        private Image plugIn_Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("process"));
        #endregion

        #region IEventPluginFactory Members

        /// <summary>
        /// Only one instance is allowed, because PlugMain keeps its monitored name and mode in
        /// static fields that every instance would share.
        /// </summary>
        public bool AllowMultipleInstances { get { return false; } }

        public IEventPlugin CreateEventPlugin()
        {
            return new PlugMain();
        }
        #endregion

    }
}
