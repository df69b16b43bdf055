/*
 * Describes the TAPI plug-in to the host and builds its PlugMain instance. The metadata members
 * are explicit interface implementations hidden from property grids. The factory allows a single
 * instance, which matches the static TAPI state in PlugMain.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.ComponentModel;
using JulMar.Atapi;
using System.Reflection;


namespace NotifierLight
{
    class TapiPluginFactory
    : IEventPluginFactory
    , IPluginImageMetadata
    , IPluginMetadata
    {
        #region IPluginMetadata Members

        [Browsable(false)]
        string IPluginMetadata.Name
        {
            get { return "TapiEvents"; }
        }

        [Browsable(false)]
        string IPluginMetadata.Description
        {
            get { return "Phone Events.\nIncoming = Offering and Dialtone"; }
        }

        [Browsable(false)]
        string IPluginMetadata.Author
        {
            get { return "Sample Author"; }
        }

        [Browsable(false)]
        string IPluginMetadata.Version
        {
            get { return "1.1"; }
        }

        [Browsable(false)]
        System.Drawing.Image IPluginImageMetadata.Icon
        {
            get { return (plugIn_Image); }
        }
             
        #endregion

        /// <summary>
        /// Only one PlugMain at a time, because all instances would share the same static manager
        /// and line.
        /// </summary>
        public bool AllowMultipleInstances { get { return false; } }
        public IEventPlugin CreateEventPlugin() { return new PlugMain(); }

        /// <summary>
        /// The icon is read from the assembly's embedded resource named tapi when the factory is
        /// constructed. Each Icon request returns that same Image.
        /// </summary>
        private Image plugIn_Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("tapi"));
    }
}
