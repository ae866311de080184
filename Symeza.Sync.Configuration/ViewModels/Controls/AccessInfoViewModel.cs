/*
 * Holds one stored account's fields for the settings list. Of its properties, only IsConnected and
 * IsEnabled raise change notifications, and IsEnabled also writes its new value through to the
 * data service.
 */
using System;
using System.Collections.Generic;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.Configuration.ViewModels.Controls
{
    /// <summary>
    /// One stored account as the settings list shows it (password in plain text). With a data
    /// service, switching IsEnabled is saved at once.
    /// </summary>
    public class AccessInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// May be null; then IsEnabled changes stay in memory only.
        /// </summary>
        private readonly IProomSyncDataService _proomSyncDataService;
        private bool _isEnabled;
        private bool _isConnected;

        public AccessInfoViewModel(IProomSyncDataService proomSyncDataService)
        {
            _proomSyncDataService = proomSyncDataService;
        }

        public Guid Id { get; set; }
        public string Uri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid MemberId { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
        public IReadOnlyCollection<ProjectSpaceData> ProjectSpaces { get; set; }
        public int? MaxSynchronizeFileSize { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // An unchanged value returns here, so a binding that sets the same value back
                // causes neither a database write nor a notification.
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                // An empty Id means the account has no stored row yet, so nothing is written, but
                // the field still changes and notifies.
                if (_proomSyncDataService != null && Id != Guid.Empty)
                    _proomSyncDataService.UpdateAccessInfoIsEnabled(Id, value);
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}
