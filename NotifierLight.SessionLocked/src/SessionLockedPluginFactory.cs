/*
 * Gives the host a name, description, version and icon for the session plugin, and creates its
 * PlugMain instances. The metadata members are explicit interface implementations marked
 * Browsable(false), so property grids do not show them. The icon is read once per factory instance
 * from the manifest resource "session". The host is told that only one instance is allowed.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace NotifierLight
{
    class SessionLockedPluginFactory : IEventPluginFactory,
        IPluginImageMetadata
    {
        /// <summary>
        /// Built when the factory is constructed, so a missing "session" resource fails at
        /// construction time, not on the first Icon read.
        /// </summary>
        private Image plugIn_Image = new Bitmap(
            Assembly.GetExecutingAssembly().GetManifestResourceStream("session"));
        #region IPluginMetadata Member

        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Name
        {
            get { return "SessionLocked"; }
        }

        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Description
        {
            get { return "Triggered when Windows session locked or unlocked"; }
        }

        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Author
        {
            get { return "Max Mustermann"; }
        }

        [System.ComponentModel.Browsable(false)]
        string IPluginMetadata.Version
        {
            get { return "1.3"; }
        }

        [System.ComponentModel.Browsable(false)]
        System.Drawing.Image IPluginImageMetadata.Icon
        {
            get { return plugIn_Image; }
        }

        #endregion

        #region IEventPluginFactory Member

        public bool AllowMultipleInstances
        {
            get { return false; }
        }

        /// <summary>
        /// Each call returns a new, unsubscribed PlugMain, which does nothing until StartPlugin is
        /// called.
        /// </summary>
        public IEventPlugin CreateEventPlugin()
        {
            return new PlugMain();
        }

        #endregion
    }
}
