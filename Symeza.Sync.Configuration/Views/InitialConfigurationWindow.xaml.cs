using System.Windows;
using Symeza.Sync.Configuration.Presentation;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// The first-run wizard (root folder, connection, project spaces), shown modally.
    /// </summary>
    public partial class InitialConfigurationWindow : Window, IDialog
    {
        public InitialConfigurationWindow()
        {
            InitializeComponent();
        }
    }
}
