/*
 * Sets a custom icon on a folder through a shell32 call. Create builds the icon path under the
 * Program Files folder, fills a native settings struct in which only the icon-file field is marked
 * valid, and passes it to the imported function with a forced write. The struct and both flag
 * enums exist only to marshal that single call.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Symeza.Sync.IO
{
    public class DesktopIcon
    {
        //added an IMPORT from shell32.dll
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern uint SHGetSetFolderCustomSettings([In]ref SHFOLDERCUSTOMSETTINGS pSettings,
            string pszPath, SHFOLDERCUSTOMSETTINGS_READWRITE dwReadWrite);

        //added this struct so we can use the SHGetSetFolderCustomSettings
        //function that we already imported
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFOLDERCUSTOMSETTINGS
        {
            /// <summary>
            /// The native call reads this size to learn which struct layout it was given, so Create
            /// sets it before the call.
            /// </summary>
            public uint dwSize;
            public FOLDERCUSTOMSETTINGSMASK dwMask;
            /// <summary>
            /// Pointer fields stay zero; the mask does not mark them as valid.
            /// </summary>
            public IntPtr pvid;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszWebViewTemplate;
            public uint cchWebViewTemplate;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszWebViewTemplateVersion;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszInfoTip;
            public uint cchInfoTip;
            public IntPtr pclsid;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszIconFile;
            public uint cchIconFile;
            public uint iIconIndex;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszLogo;
            public uint cchLogo;
        }

        [Flags]
        private enum FOLDERCUSTOMSETTINGSMASK : uint
        {
            /// <summary>
            /// Mask bits name the fields the call should read or write; Create sets only
            /// FCSM_ICONFILE.
            /// </summary>
            FCSM_VIEWID = 0x00000001,
            FCSM_WEBVIEWTEMPLATE = 0x00000002,
            FCSM_INFOTIP = 0x00000004,
            FCSM_CLSID = 0x00000008,
            FCSM_ICONFILE = 0x00000010,
            FCSM_LOGO = 0x00000020,
            FCSM_FLAGS = 0x00000040,
        }

        [Flags]
        private enum SHFOLDERCUSTOMSETTINGS_READWRITE : uint
        {
            FCS_READ = 0x00000001,
            FCS_FORCEWRITE = 0x00000002,
            /// <summary>
            /// FCS_WRITE combines the read and force-write bits; Create passes FCS_FORCEWRITE on
            /// its own.
            /// </summary>
            FCS_WRITE = FCS_READ | FCS_FORCEWRITE,
        }

        /// <summary>
        /// Sets a custom icon for a folder.
        /// </summary>
        public static void Create(string directory, string iconName)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Example: iconName "a.ico" yields "<Program Files>\Symeza\Proom\a.ico"; the folder is
            // not checked for an existing file.
            string source = Path.Combine(folder, @"Symeza\Proom", iconName);
            
            //and now we use this to create our custom folder icons
            SHFOLDERCUSTOMSETTINGS FolderSettings = new SHFOLDERCUSTOMSETTINGS();
            // Marshal.SizeOf measures the struct as declared here, so the field order and types
            // must keep matching the native layout.
            FolderSettings.dwSize = (uint)Marshal.SizeOf(typeof(SHFOLDERCUSTOMSETTINGS));
            // Because the mask holds only the icon-file bit, the empty info tip set below is not
            // applied.
            FolderSettings.dwMask = FOLDERCUSTOMSETTINGSMASK.FCSM_ICONFILE;
            FolderSettings.pszIconFile = source;
            FolderSettings.pszInfoTip = "";
            FolderSettings.iIconIndex = 0;
            // The uint result is not inspected, so Create returns normally whether or not the
            // shell stored the icon.
            SHGetSetFolderCustomSettings(ref FolderSettings, directory, SHFOLDERCUSTOMSETTINGS_READWRITE.FCS_FORCEWRITE);
        }
    }
}
