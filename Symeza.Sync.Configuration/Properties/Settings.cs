using System.Configuration;

namespace Symeza.Sync.Configuration.Properties
{
    /// <summary>
    /// The user settings of the configurator (saved when a window closes; none is read yet).
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _Default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _Default; }
        }
    }
}
