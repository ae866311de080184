// Stand-in for the Windows Script Host shell COM library (IWshRuntimeLibrary), which exists only on
// Windows: just the types the service's autostart shortcut uses. There is no shell to make a
// shortcut here, so CreateShortcut refuses.
using System;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F")]
    public interface IWshShell2
    {
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string WorkingDirectory { get; set; }

        string IconLocation { get; set; }

        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            throw new PlatformNotSupportedException("No Windows shell to create " + pathLink);
        }
    }
}
