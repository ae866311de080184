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
}
