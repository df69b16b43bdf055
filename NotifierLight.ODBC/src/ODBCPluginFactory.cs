/*
 * Supplies the host with the ODBC plugin's name, description, version and icon, and creates a
 * fresh PlugMain whenever one is requested. AllowMultipleInstances returns true, so the host may
 * create several plugins, each with its own data source, query and light.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

namespace NotifierLight
{
    class ODBCPluginFactory : IEventPluginFactory, IPluginImageMetadata
    {
        [Browsable(false)]
        string IPluginMetadata.Name { get { return "ODBC"; } }
        [Browsable(false)]
        string IPluginMetadata.Description { get { return "Execute a SQL Query and interprete its result"; } }
        [Browsable(false)]
        string IPluginMetadata.Author { get { return "Jane Example"; } }
        [Browsable(false)]
        string IPluginMetadata.Version { get { return "1.0"; } }
        [Browsable(false)]
        Image IPluginImageMetadata.Icon { get { return plugIn_Image; } }


        /// <summary>
        /// Loaded once for each factory, when it is constructed, from the manifest resource named
        /// odbc.
        /// </summary>
        Image plugIn_Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("odbc"));

        public bool AllowMultipleInstances
        {
            get { return true; }
        }

        public IEventPlugin CreateEventPlugin()
        {
            return new PlugMain();
        }
    }
}
