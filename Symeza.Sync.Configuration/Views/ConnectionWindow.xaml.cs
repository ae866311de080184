using System.Windows;
using Symeza.Sync.Configuration.Presentation;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// The dialog that adds or edits an account (DialogService.EditConnection).
    /// </summary>
    public partial class ConnectionWindow : Window, IDialog
    {
        public ConnectionWindow()
        {
            InitializeComponent();
        }
    }
}
