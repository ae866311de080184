using System.Windows;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// Root folder, accounts and each account's project spaces.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
