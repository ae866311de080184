using System.Collections.Generic;
using System.ServiceModel;

namespace Symeza.Sync
{
    /// <summary>
    /// The service's operations for the configurator; callbacks go back through
    /// IConfigurationCallBack.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IConfigurationCallBack))]
    public interface IConfigurationService
    {
        /// <summary>
        /// Returns the receive timeout in seconds; the configurator keeps the channel alive within it.
        /// </summary>
        [OperationContract]
        int Register(string configurationFolder, string locale);

        [OperationContract]
        bool IsAlive();

        [OperationContract]
        void KeepAlive();

        [OperationContract]
        bool Start(out string msg);

        [OperationContract]
        void Stop(StopMode state);

        [OperationContract]
        void CloseApplication();

        [OperationContract]
        void ResetErrors();

        [OperationContract]
        List<SyncOperationStep> GetTraceHistory();

        [OperationContract]
        List<ProjectSpaceData> GetProjectSpaceInformation();

        [OperationContract]
        void SetProviders(List<ProviderDescription> providers);
    }

    /// <summary>
    /// Notifications from the service to the configurator; one-way, so the service never waits
    /// for the configurator.
    /// </summary>
    public interface IConfigurationCallBack
    {
        [OperationContract(IsOneWay = true)]
        void ShowErrorMessage(string errorMessage, bool forceStop, bool tooltipMessageOnly = false);

        [OperationContract(IsOneWay = true)]
        void ShowMessage(string message, bool forceStop = false);

        [OperationContract(IsOneWay = true)]
        void ShowTraceMessage(string message, string accountName);

        [OperationContract(IsOneWay = true)]
        void SetIconState(SynchronizeState state);

        [OperationContract(IsOneWay = true)]
        void SetSyncItemState(SyncOperationStep step);

        [OperationContract(IsOneWay = true)]
        void SynchronizationStart();

        [OperationContract(IsOneWay = true)]
        void SynchronizationFinished();

        [OperationContract(IsOneWay = true)]
        void Progress(FileProgressEventArgs e);

        [OperationContract(IsOneWay = true)]
        void ProcessAnotherAttemptToStartSyncApp();
    }

    /// <summary>
    /// What the Explorer extension asks the service.
    /// </summary>
    [ServiceContract]
    public interface IQueryService
    {
        [OperationContract]
        void SetDataDirectory(string dataDirectory);

        [OperationContract]
        SynchronizationStateResult GetSynchronizationState(string proomKey, string fullName);

        [OperationContract]
        FileLinkResult GetFileLink(string fileId);
    }
}
