/*
 * Supplies a mail-trigger event plugin to a host: the factory exposes fixed name, description,
 * version and icon metadata through explicit interface members, and each CreateEventPlugin call
 * builds a new PlugMain.
 */
using System;
using System.Web;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;


namespace NotifierLight
{
    class IMAPPluginFactory : IEventPluginFactory, IPluginImageMetadata
    {

        /// <summary>
        /// Read from the embedded manifest resource "mail" when the factory is constructed, so a
        /// missing resource makes construction fail.
        /// </summary>
        Image plugIn_Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("mail"));

        #region IPluginMetadata Members
        /// <summary>
        /// Browsable(false) hides this member from property grids that display the factory.
        /// </summary>
        [Browsable(false)]
        string IPluginMetadata.Name
        {
            get { return "GotMail"; }
        }

        [Browsable(false)]
        string IPluginMetadata.Description
        {
            get
            {
                return "Triggered on incomming imap email";
            }
        }

        [Browsable(false)]
        string IPluginMetadata.Author
        {
            get { return "René Renbetro"; }
        }

        [Browsable(false)]
        string IPluginMetadata.Version
        {
            get { return "1.0"; }
        }
        #endregion
        #region IPluginImageMetadata Members

        [Browsable(false)]
        Image IPluginImageMetadata.Icon
        {
            get { return plugIn_Image; }
        }

        #endregion

        public IEventPlugin  CreateEventPlugin()
        {
            // Returns a separate instance on every call, consistent with AllowMultipleInstances
            // being true.
            return new PlugMain();
        }

        public bool AllowMultipleInstances
        {
            get { return true; }
        }
    }
}
