using System;
using System.Globalization;

namespace Symeza.Sync
{
    /// <summary>
    /// One side of the synchronisation: index 0 is the local file system, index 1 the server.
    /// </summary>
    public interface IDataProvider : IDisposable
    {
        ProviderType Type { get; }

        /// <summary>
        /// The user named in conflict copies.
        /// </summary>
        string UserId { get; }

        bool ConfigurationChanged { get; }

        void Init();

        void SetSynchronizerInterface(ISynchronizer synchronizer);

        void SetCulture(CultureInfo culture);

        void SetCallbackToConfigurator(ISynchronizerTrigger trigger);

        bool CanReset(out string message);

        bool Reset(out string message);

        string GetRootId();

        /// <summary>
        /// Notifies every entry present; an entry not notified counts as deleted.
        /// </summary>
        RefreshStateResult RefreshState(Func<bool> isStopRequested);

        void RefreshInformation(string id);

        /// <summary>
        /// Null when the entry is gone.
        /// </summary>
        IFileMetadata GetInformation(string id);

        IFileOperationResult FileOperation(IFileOperationData data);

        /// <summary>
        /// Opens an entry's content for the other side to read.
        /// </summary>
        FileOpenResult Open(string id);

        void SubmitChanges(string id);

        void SynchronisationFinishForItem(IFileMetadata metadata);

        bool CanSynchronize(SynchronizeDirection direction, ISyncStateEntry own, ISyncStateEntry other);

        bool CanSynchronizeRoot(ISyncStateEntry entry);

        bool CanSynchronizeFile(string path, long size);

        string CreateNameForRootElement(string name);

        void SetNewNameForRootElement(string id, string name);

        void SetSynchronizingFlag(bool synchronizing);
    }
}
