namespace Symeza.Sync.IO.LocalResources {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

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
