/*
 * Looks up the status window's and tray icon's texts by key in the embedded MainWindowRes
 * resources, for the culture held in Culture. The manager is built on first use and kept, while
 * each text property asks it again on every read.
 */
using System.Globalization;
using System.Resources;

namespace Symeza.Sync.Configuration.LocalResources
{
    /// <summary>
    /// Texts of the status window and the tray icon (MainWindowRes.resx).
    /// </summary>
    internal class MainWindowRes
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; from then on the same manager serves
        /// every lookup.
        /// </summary>
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return _ResourceManager ?? (_ResourceManager = new ResourceManager("Symeza.Sync.Configuration.LocalResources.MainWindowRes", typeof(MainWindowRes).Assembly)); }
        }

        /// <summary>
        /// Null, the default, makes GetString use the calling thread's current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string Productname
        {
            get { return ResourceManager.GetString("Productname", Culture); }
        }

        /// <summary>
        /// {0} files ({1:N0} KB) waiting to be transferred
        /// </summary>
        internal static string TransferSummary
        {
            // A composite format: MainViewModel passes the file count and size / 1024 with integer
            // division, so 3 files of 5,120 bytes give "3 files (5 KB)".
            get { return ResourceManager.GetString("TransferSummary", Culture); }
        }

        internal static string MenuOpenFolder
        {
            get { return ResourceManager.GetString("MenuOpenFolder", Culture); }
        }

        internal static string MenuStatus
        {
            get { return ResourceManager.GetString("MenuStatus", Culture); }
        }

        internal static string MenuSettings
        {
            get { return ResourceManager.GetString("MenuSettings", Culture); }
        }

        internal static string MenuPause
        {
            get { return ResourceManager.GetString("MenuPause", Culture); }
        }

        internal static string MenuResetErrors
        {
            get { return ResourceManager.GetString("MenuResetErrors", Culture); }
        }

        internal static string MenuExit
        {
            get { return ResourceManager.GetString("MenuExit", Culture); }
        }

        internal static string ServiceNotReachable
        {
            get { return ResourceManager.GetString("ServiceNotReachable", Culture); }
        }
    }
}
