/*
 * Looks up the settings window's texts by key in the embedded Messages resources; the manager is
 * built on the first lookup and kept, and a null Culture uses the thread's current UI culture.
 */
using System.Globalization;
using System.Resources;

namespace Symeza.Sync.Presentation.Resources
{
    /// <summary>
    /// Texts of the settings window (Messages.resx).
    /// </summary>
    internal class Messages
    {
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return _ResourceManager ?? (_ResourceManager = new ResourceManager("Symeza.Sync.Presentation.Resources.Messages", typeof(Messages).Assembly)); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Folder
        {
            get { return ResourceManager.GetString("Folder", Culture); }
        }
    }
}
