/*
 * Shows the application's WPF message boxes under one fixed caption, a Windows Forms folder picker
 * and a modal connection editor. The folder picker and the connection editor return null when the
 * user does not confirm. Both WPF and Windows Forms are imported, so MessageBox is aliased to the
 * WPF type to avoid an ambiguous name.
 */
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.Configuration.ViewModels;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.Configuration.Views;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.IO.LocalResources;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Symeza.Sync.Configuration.Services
{
    public class DialogService : IDialogService
    {
        private const string CAPTION = "PROOM Sync";

        public void ShowMessage(string message, MessageBoxImage image)
        {
            MessageBox.Show(message, CAPTION, MessageBoxButton.OK, image);
        }

        public bool Prompt(string message)
        {
            // Returns true only when the user answers Yes to the warning box.
            return MessageBox.Show(message, CAPTION, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
        
        public string SelectFolder(string selectedFolder, string description)
        {
            using var dialog = new FolderBrowserDialog { Description = RootFolderControlRes.SelectFolderDescription, SelectedPath = selectedFolder, ShowNewFolderButton = true };
            DialogResult result = dialog.ShowDialog();

            // Any result other than OK, such as Cancel, yields null instead of a path.
            if (result != DialogResult.OK)
            {
                return null;
            }
            return dialog.SelectedPath;            
        }

        public AccessInfo EditConnection(IProomApiService proomApiService, IDataAccessFactory dataAccessFactory, AccessInfoViewModel accessInfoViewModel, IReadOnlyCollection<AccessInfo> accessInfos, Window parentWindow)
        {
            var window = new ConnectionWindow();
            // Setting Owner ties the modal window to the parent window.
            window.Owner = parentWindow;
            var viewModel = new ConnectionWindowViewModel(proomApiService, dataAccessFactory, accessInfoViewModel, accessInfos, this, window);
            window.DataContext = viewModel;

            // ShowDialog returns a nullable bool, so false and null both count as not confirmed.
            if (window.ShowDialog() != true)
            {
                return null;
            }
            
            // The edited access info is built by the connection control view model, and only after
            // a confirmed dialog.
            return viewModel.ConnectionControlViewModel.GetAccessInfo();
        }
        
    }
}
