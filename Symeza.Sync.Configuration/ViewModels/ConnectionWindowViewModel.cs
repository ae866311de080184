/*
 * Window view model that builds a connection control view model from the given API service, data
 * access factory, access infos, dialog service and window, then hands it the access info to work
 * with.
 */
using System.Collections.Generic;
using Symeza.Sync.Configuration.LocalResources;
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.Configuration.ViewModels
{
    public class ConnectionWindowViewModel : BaseViewModel
    {
        public ConnectionControlViewModel ConnectionControlViewModel { get; }

        public ConnectionWindowViewModel(IProomApiService proomApiService, IDataAccessFactory dataAccessFactory,
            AccessInfoViewModel accessInfoViewModel, IReadOnlyCollection<AccessInfo> accessInfos,
            IDialogService dialogService,IDialog window)
        {
            ConnectionControlViewModel = new ConnectionControlViewModel(proomApiService,
                dataAccessFactory, accessInfos, dialogService, window);
            // The access info is set only after construction, so the control already holds the
            // access info collection when it receives this entry.
            ConnectionControlViewModel.SetAccessInfo(accessInfoViewModel);
        }
    }
}
