using System;
using System.Globalization;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.Proom
{
    // Transitional: the remote provider is written with its own issue.
    public class SyncProvider : IDataProvider, IProomService
    {
        public SyncProvider(string name, SyncSettings syncSettings, IProomSyncDataService proomSyncDataService) { }
        public ProviderType Type => ProviderType.RemoteFilesystem;
        public string UserId => throw new NotImplementedException();
        public bool ConfigurationChanged => throw new NotImplementedException();
        public void Init() => throw new NotImplementedException();
        public void SetSynchronizerInterface(ISynchronizer synchronizer) => throw new NotImplementedException();
        public void SetCulture(CultureInfo culture) => throw new NotImplementedException();
        public void SetCallbackToConfigurator(ISynchronizerTrigger trigger) => throw new NotImplementedException();
        public bool CanReset(out string message) => throw new NotImplementedException();
        public bool Reset(out string message) => throw new NotImplementedException();
        public string GetRootId() => throw new NotImplementedException();
        public RefreshStateResult RefreshState(Func<bool> isStopRequested) => throw new NotImplementedException();
        public void RefreshInformation(string id) => throw new NotImplementedException();
        public IFileMetadata GetInformation(string id) => throw new NotImplementedException();
        public IFileOperationResult FileOperation(IFileOperationData data) => throw new NotImplementedException();
        public FileOpenResult Open(string id) => throw new NotImplementedException();
        public void SubmitChanges(string id) => throw new NotImplementedException();
        public void SynchronisationFinishForItem(IFileMetadata metadata) => throw new NotImplementedException();
        public bool CanSynchronize(SynchronizeDirection direction, ISyncStateEntry own, ISyncStateEntry other) => throw new NotImplementedException();
        public bool CanSynchronizeRoot(ISyncStateEntry entry) => throw new NotImplementedException();
        public bool CanSynchronizeFile(string path, long size) => throw new NotImplementedException();
        public string CreateNameForRootElement(string name) => throw new NotImplementedException();
        public void SetNewNameForRootElement(string id, string name) => throw new NotImplementedException();
        public void SetSynchronizingFlag(bool synchronizing) => throw new NotImplementedException();
        public System.Collections.Generic.IEnumerable<ProjectSpaceData> GetProjectInformation() => throw new NotImplementedException();
        public FileLinkResult GetFileLink(string id) => throw new NotImplementedException();
        public void Dispose() { }
    }
}
