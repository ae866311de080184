namespace Symeza.Sync.IO {
    using System;
    using System.Runtime.InteropServices;

    public class ProviderConfiguration
    {
        public string SyncFolder
        {
            get;
            set;
        }
    }

    public static class RecycleBin
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHFILEOPSTRUCT
        {
            internal IntPtr hwnd;

            [MarshalAs(UnmanagedType.U4)]
            internal int wFunc;

            internal string pFrom;

            internal string pTo;

            internal short fFlags;

            [MarshalAs(UnmanagedType.Bool)]
            internal bool fAnyOperationsAborted;

            internal IntPtr hNameMappings;

            internal string lpszProgressTitle;
        }

        private const int FO_DELETE = 3;

        private const int FOF_ALLOWUNDO = 64;

        private const int FOF_SILENT = 4;

        private const int FOF_NOCONFIRMATION = 16;

        private const int FOF_NOERRORUI = 1024;

        private const int FOF_NO_UI = 1044;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        public static int DeleteFiles(string filePath)
        {
            SHFILEOPSTRUCT FileOp = default(SHFILEOPSTRUCT);
            FileOp.wFunc = FO_DELETE;
            FileOp.pFrom = filePath + "\0";
            FileOp.fFlags = FOF_NO_UI | FOF_ALLOWUNDO;
            return SHFileOperation(ref FileOp);
        }
    }
}

namespace Symeza.Sync.IO.LocalResources {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    public class RootFolderControlRes {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal RootFolderControlRes() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    ResourceManager temp = new ResourceManager("Symeza.Sync.IO.LocalResources.RootFolderControlRes", typeof(RootFolderControlRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AdpateDate {
            get {
                return ResourceManager.GetString("AdpateDate", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string ChangingFolder {
            get {
                return ResourceManager.GetString("ChangingFolder", resourceCulture);
            }
        }

        public static string CloseExplorerInstances {
            get {
                return ResourceManager.GetString("CloseExplorerInstances", resourceCulture);
            }
        }

        public static string ErrorChangingFolder {
            get {
                return ResourceManager.GetString("ErrorChangingFolder", resourceCulture);
            }
        }

        public static string ErrorNonEmptyFolder {
            get {
                return ResourceManager.GetString("ErrorNonEmptyFolder", resourceCulture);
            }
        }

        public static string ErrorNoValidProomFolder {
            get {
                return ResourceManager.GetString("ErrorNoValidProomFolder", resourceCulture);
            }
        }

        public static string InfoFolder {
            get {
                return ResourceManager.GetString("InfoFolder", resourceCulture);
            }
        }

        public static string MoveFolderDescription {
            get {
                return ResourceManager.GetString("MoveFolderDescription", resourceCulture);
            }
        }

        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        public static string OldExtension {
            get {
                return ResourceManager.GetString("OldExtension", resourceCulture);
            }
        }

        public static string ProviderName {
            get {
                return ResourceManager.GetString("ProviderName", resourceCulture);
            }
        }

        public static string RootFolder {
            get {
                return ResourceManager.GetString("RootFolder", resourceCulture);
            }
        }

        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }

        public static string SelectFolderDescription {
            get {
                return ResourceManager.GetString("SelectFolderDescription", resourceCulture);
            }
        }

        public static string TooltipChangeFolder {
            get {
                return ResourceManager.GetString("TooltipChangeFolder", resourceCulture);
            }
        }
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class Messages {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Messages() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    ResourceManager temp = new ResourceManager("Symeza.Sync.IO.LocalResources.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ConfigurationChanged {
            get {
                return ResourceManager.GetString("ConfigurationChanged", resourceCulture);
            }
        }

        internal static string DirectoryContainsFiles {
            get {
                return ResourceManager.GetString("DirectoryContainsFiles", resourceCulture);
            }
        }

        internal static string DirectoryContainsSubDirectory {
            get {
                return ResourceManager.GetString("DirectoryContainsSubDirectory", resourceCulture);
            }
        }

        internal static string ErrorDeleteDirectory {
            get {
                return ResourceManager.GetString("ErrorDeleteDirectory", resourceCulture);
            }
        }

        internal static string ErrorDeleteFile {
            get {
                return ResourceManager.GetString("ErrorDeleteFile", resourceCulture);
            }
        }

        internal static string ErrorSaveConfiguration {
            get {
                return ResourceManager.GetString("ErrorSaveConfiguration", resourceCulture);
            }
        }

        internal static string InvalidCharacter {
            get {
                return ResourceManager.GetString("InvalidCharacter", resourceCulture);
            }
        }

        internal static string NoConfiguration {
            get {
                return ResourceManager.GetString("NoConfiguration", resourceCulture);
            }
        }
    }
}

namespace Symeza.Sync.IO.Exceptions {
    using System.IO;
    using Exception = System.Exception;

    public class AccessFullPathException : Exception
    {
        public string DirectoryName
        {
            get;
        }

        public AccessFullPathException(string directoryName, string fileName, PathTooLongException innerException)
            : base($"{innerException.Message}\nDirectory: {directoryName}\nFile: {fileName}", innerException)
        {
            DirectoryName = directoryName;
        }
    }
}

namespace Symeza.Sync.IO {
    using System;
    using System.IO;

    public interface IFileChangeInformation
    {
        DateTime TimeStamp
        {
            get;
        }

        WatcherChangeTypes ChangeType
        {
            get;
        }

        string FullName
        {
            get;
        }

        string OldName
        {
            get;
        }
    }

    internal interface IFileData {
        FileData Get(string id);
    }
}
