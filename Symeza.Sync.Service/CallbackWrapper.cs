/*
 * Forwards notifications from the sync service to an IConfigurationCallBack client, running each
 * call on a new thread so the caller never blocks on the client. Each internal method does nothing
 * when the callback is null, and some also drop empty messages or null arguments. The rest hand a
 * closure to CallService. CallService chains the threads through the shared static _LastThread, so
 * calls run in the order they were queued, across all callbacks. Exceptions thrown by the client
 * are logged through the class's tracer instead of reaching the caller.
 */
using Symeza.Sync.DataAccess;
using Symeza.Sync.Proom;
using System;
using System.Threading;




namespace Symeza.Sync.Service
{
    internal class CallbackWrapper
    {
        private static readonly Symeza.ProSystem.Trace.PTracer log = Symeza.ProSystem.Trace.PTrace.getTracer(Const.NameSpaceForTrace, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Most recently queued notification thread, shared by every callback; the next call waits
        /// on it.
        /// </summary>
        private static Thread _LastThread;

        private static void CallService(System.Action action)
        {
            // Each call's thread waits for the one before it, so notifications reach the client in
            // the order they were made; a Progress never follows a later SynchronizationFinished.
            Thread previous = null;
            var thread = new Thread(() =>
            {
                previous?.Join();
                // Drops the captured reference once the earlier thread has ended, so each finished
                // thread is not kept alive by the one after it.
                previous = null;
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    // An unhandled exception on this thread would end the process, so client
                    // failures are only traced.
                    log.TraceException(ex);
                }
            });

            // The atomic swap gives each concurrent caller a distinct predecessor, so the threads
            // form one unbroken chain. This must happen before Start, or the thread could read a
            // null previous and run out of order.
            previous = Interlocked.Exchange(ref _LastThread, thread);
            thread.Start();
        }

        internal static void ShowErrorMessage(IConfigurationCallBack callback, string message, bool forceStop, bool tooltipMessageOnly = false)
        {
            if (callback != null && !string.IsNullOrEmpty(message))
            {
                CallService(() => callback.ShowErrorMessage(message, forceStop, tooltipMessageOnly));
            }
        }

        internal static void SynchronizationStart(IConfigurationCallBack callback)
        {
            if (callback != null)
            {
                CallService(() => callback.SynchronizationStart());
            }
        }

        internal static void ShowMessage(IConfigurationCallBack callback, string message)
        {
            if (callback != null)
            {
                CallService(() => callback.ShowMessage(message, false));
            }
        }

        internal static void ShowTraceMessage(IConfigurationCallBack callback, string message, string accountName)
        {
            if (callback != null && !string.IsNullOrEmpty(message))
            {
                CallService(() => callback.ShowTraceMessage(message, accountName));
            }
        }

        internal static void SetIconState(IConfigurationCallBack callback, SynchronizeState state)
        {
            if (callback != null)
            {
                CallService(() => callback.SetIconState(state));
            }
        }

        internal static void SetSyncItemState(IConfigurationCallBack callback, SyncOperationStep syncStep)
        {
            if (callback != null && syncStep != null)
            {
                CallService(() => callback.SetSyncItemState(syncStep));
            }
        }

        internal static void SynchronizationFinish(IConfigurationCallBack callback)
        {
            if (callback != null)
            {
                CallService(() => callback.SynchronizationFinished());
            }
        }

        internal static void ShowException(IConfigurationCallBack callback, Exception e)
        {
            // A null exception is ignored; a null callback or empty message is dropped by
            // ShowErrorMessage, which is always called with forceStop false.
            if (e != null)
            {
                ShowErrorMessage(callback, e.Message, false);
            }
        }

        internal static void Progress(IConfigurationCallBack callback, FileProgressEventArgs e)
        {
            if (callback != null)
            {
                CallService(() => callback.Progress(e));
            }
        }

        internal static void ProcessAnotherAttemptToStartSyncApp(IConfigurationCallBack callback)
        {
            if (callback != null)
            {
                CallService(() => callback.ProcessAnotherAttemptToStartSyncApp());
            }
        }
    }
}
