using System.Windows.Controls;
using Symeza.Sync.Configuration.ViewModels.Controls;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// Name, server, login and language of an account (ConnectionControlViewModel).
    /// </summary>
    public partial class ConnectionControl : UserControl
    {
        public ConnectionControl()
        {
            InitializeComponent();
            // A PasswordBox cannot be bound: its text is passed to the model here.
            DataContextChanged += (s, e) => PasswordBox.Password = (e.NewValue as ConnectionControlViewModel)?.Password ?? string.Empty;
            PasswordBox.PasswordChanged += (s, e) =>
            {
                var viewModel = DataContext as ConnectionControlViewModel;
                if (viewModel != null)
                    viewModel.Password = PasswordBox.Password;
            };
        }
    }
}
