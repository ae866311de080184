/*
 * Receives calls from a WCF service (the callback side of a duplex contract) and turns each one
 * into a .NET event for local subscribers. Each public method packs its arguments into an
 * event-args object and raises the matching event. If nothing is subscribed, the call does
 * nothing. A single shared instance is reached through GetInstance, so any handlers attached to it
 * stay attached for every later callback.
 */
using System;
using System.ServiceModel;

namespace Symeza.Sync.Configuration
{
    /// <summary>
    /// ConcurrencyMode.Multiple lets WCF dispatch several callback calls at once, so handlers may
    /// run concurrently and off the UI thread and must marshal any UI work themselves.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CallbackHandler : IConfigurationCallBack
    {
        /// <summary>
        /// Created once when the type initializes, and GetInstance returns this same object every
        /// time.
        /// </summary>
        private static readonly CallbackHandler Instance = new CallbackHandler();

        public event EventHandler<FileProgressEventArgs> ProgressChangedEvent;

        public void Progress(FileProgressEventArgs e)
        {
            // The null-conditional invoke reads the delegate once, so a handler removed on another
            // thread cannot cause a null reference here.
            ProgressChangedEvent?.Invoke(this, e);
        }

        public static CallbackHandler GetInstance()
        {
            return Instance;
        }

        #region Define the ServiceStateChanged event and support methods

        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChangedEvent;

        protected virtual void OnServiceStateChangedEvent(ServiceStateChangedEventArgs args)
        {
            ServiceStateChangedEvent?.Invoke(this, args);
        }

        public void SetIconState(SynchronizeState state)
        {
            // Each call builds a new args object, and because State has an internal setter only
            // this assembly can fill it.
            OnServiceStateChangedEvent(new ServiceStateChangedEventArgs { State = state });
        }

        #endregion

        #region Define the SynchronizationStart event and support methods

        public event EventHandler SynchronizationStartEvent;

        public void SynchronizationStart()
        {
            OnSynchronizationStart(EventArgs.Empty);
        }

        protected void OnSynchronizationStart(EventArgs args)
        {
            SynchronizationStartEvent?.Invoke(this, args);
        }

        #endregion

        #region Define the SynchronizationFinished event and support methods

        public event EventHandler SynchronizationFinishedEvent;

        public void SynchronizationFinished()
        {
            OnSynchronizationFinished(EventArgs.Empty);
        }

        protected void OnSynchronizationFinished(EventArgs args)
        {
            SynchronizationFinishedEvent?.Invoke(this, args);
        }

        public event EventHandler<EventArgs> ProcessAnotherAttemptToStartSyncAppEvent;

        public void ProcessAnotherAttemptToStartSyncApp()
        {
            // Unlike the other events, this one is raised directly, with no protected On method
            // for subclasses to override.
            ProcessAnotherAttemptToStartSyncAppEvent?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Define the SyncStateForItemChanged event and support methods

        public event EventHandler<SyncStateChangedEventArgs> SyncStateForItemChangedEvent;

        public void SetSyncItemState(SyncOperationStep step)
        {
            OnSyncStateForItemChanged(new SyncStateChangedEventArgs { Step = step });
        }

        protected void OnSyncStateForItemChanged(SyncStateChangedEventArgs args)
        {
            SyncStateForItemChangedEvent?.Invoke(this, args);
        }
        #endregion

        #region Define the MessageEvent event and support methods

        public event EventHandler<MessageEventArgs> MessageEvent;

        protected virtual void OnMessageEvent(MessageEventArgs args)
        {
            MessageEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Show message
        /// </summary>
        public void ShowErrorMessage(string errorMessage, bool forceStop, bool tooltipMessageOnly = false)
        {
            // The account name is left null for error messages, and tooltipMessageOnly defaults to
            // false.
            OnMessageEvent(new MessageEventArgs { MessageType = MessageEventArgs.TypeOfMessage.Error, Message = errorMessage, ForceStop = forceStop, TooltipMessageOnly = tooltipMessageOnly });
        }

        /// <summary>
        /// Show trace
        /// </summary>
        /// <param name="message"></param>
        public void ShowTraceMessage(string message, string accountName)
        {
            // Trace messages carry the account name, while ForceStop and TooltipMessageOnly keep
            // their default of false.
            OnMessageEvent(new MessageEventArgs { MessageType = MessageEventArgs.TypeOfMessage.Trace, Message = message, AccountName = accountName });
        }

        public void ShowMessage(string message, bool forceStop = false)
        {
            // Information messages never set TooltipMessageOnly or AccountName.
            OnMessageEvent(new MessageEventArgs { MessageType = MessageEventArgs.TypeOfMessage.Information, Message = message, ForceStop = forceStop });
        }

        #endregion
    }
}
