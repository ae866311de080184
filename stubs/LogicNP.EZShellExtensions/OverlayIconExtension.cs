// Stand-in for LogicNP.EZShellExtensions, the commercial library whose OverlayIconExtension turns a
// class into an Explorer icon-overlay handler: just the members the overlay extension uses,
// plus the two entry points through which the shell (here stubs/ExplorerHost) asks it.
using System;

namespace LogicNP.EZShellExtensions
{
    /// <summary>
    /// The shell's request for the overlay's icon file.
    /// </summary>
    public class IconFileAndIndexEventArgs : EventArgs
    {
        public string IconFile { get; set; }
    }

    /// <summary>
    /// Base of an icon-overlay handler: the shell asks once for the icon, then per file whether
    /// to show it.
    /// </summary>
    public class OverlayIconExtension
    {
        protected virtual bool OnGetOverlayIconFileAndIndex(IconFileAndIndexEventArgs e)
        {
            return false;
        }

        protected virtual bool OnShouldDisplayOverlayIcon(string targetFile, int attributes)
        {
            return false;
        }

        /// <summary>
        /// The shell's IShellIconOverlayIdentifier.GetOverlayInfo; false when there is no icon.
        /// </summary>
        public bool GetOverlayInfo(out string iconFile)
        {
            var e = new IconFileAndIndexEventArgs();
            bool ok = OnGetOverlayIconFileAndIndex(e);
            iconFile = e.IconFile;
            return ok && !string.IsNullOrEmpty(iconFile);
        }

        /// <summary>
        /// The shell's IShellIconOverlayIdentifier.IsMemberOf: whether path gets this badge.
        /// </summary>
        public bool IsMemberOf(string path, int attributes)
        {
            return OnShouldDisplayOverlayIcon(path, attributes);
        }

        /// <summary>
        /// Registers the handler with the shell. There is no shell registry to write here.
        /// </summary>
        public static void RegisterExtension(Type t)
        {
        }

        /// <summary>
        /// Removes the handler's shell registration. There is no shell registry to write here.
        /// </summary>
        public static void UnRegisterExtension(Type t)
        {
        }
    }
}
