/*
 * Declares the events a synchronizer raises to report start, finish, steps, exceptions, errors,
 * information and file progress.
 */
using System;

namespace Symeza.Sync
{
    public interface ISynchronizerEvents
    {
        /// <summary>
        /// Only Start passes plain EventArgs; every other event carries its own argument type.
        /// </summary>
        event EventHandler Start;
        event EventHandler<SynchronizeOperationFinish> Finish;
        event EventHandler<SyncOperationStep>          Step;

        event EventHandler<SynchronizeExceptionArgs> Exception;
        event EventHandler<SynchronizeErrorEventArgs> Error;
        event EventHandler<SynchronizeInformationEventArgs> Info;
        event EventHandler<FileProgressEventArgs> Progress;
    }
}
