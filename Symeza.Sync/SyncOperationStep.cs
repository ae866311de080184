/*
 * Records one synchronisation step for the log and for WCF callers: the account (fixed at
 * construction), the file, the times, the action and direction, and how the step ended. HasError
 * looks only at OperationState, and CheckSame lets a caller recognise a repeated identical
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// One logged step of a synchronisation; crosses WCF.
    /// </summary>
    [DataContract]
    public class SyncOperationStep
    {
        /// <summary>
        /// Parameters starts as an empty list, so callers can add message arguments without a null
        /// check. DataContractSerializer does not run constructors, so a deserialized step gets
        /// Parameters only from its serialized data.
        /// </summary>
        public SyncOperationStep(string accountName)
        {
            AccountName = accountName;
            Parameters = new List<string>();
        }

        /// <summary>
        /// The private setter still lets the data contract serializer restore AccountName, because
        /// it sets DataMember properties whatever the setter's visibility.
        /// </summary>
        [DataMember]
        public string AccountName { get; private set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid FileId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string MessageResourceId { get; set; }

        [DataMember]
        public List<string> Parameters { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public ChangeType Action { get; set; }

        [DataMember]
        public SynchronizeDirection Direction { get; set; }

        [DataMember]
        public FileSystemType FileType { get; set; }

        [DataMember]
        public SyncOperationState OperationState { get; set; }

        [DataMember]
        public string State { get; set; }

        /// <summary>
        /// "Result/ResultError", e.g. "OK/None".
        /// </summary>
        [DataMember]
        public string Result { get; set; }

        [DataMember]
        public string ResultMessage { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        public bool HasError()
        {
            // Only OperationState decides here; an ErrorCode, StackTrace or failed Result without
            // the Error state does not count as an error.
            return OperationState == SyncOperationState.Error;
        }

        /// <summary>
        /// The same item failed the same way.
        /// </summary>
        public bool CheckSame(SyncOperationStep step)
        {
            // A null step never matches. Message, Path and the times are ignored, so the same
            // failure at another time counts as the same. The string comparisons are ordinal and
            // case-sensitive.
            return step != null && FileId == step.FileId && MessageResourceId == step.MessageResourceId && Result == step.Result;
        }

        public override string ToString()
        {
            // StartTime is formatted with the current culture's default date format.
            return string.Format("{0} {1} {2}", StartTime, Message, Result);
        }
    }
}
