/*
 * Carries one stored synchronization error record. Create copies an ItemWithError from the data
 * layer into typed fields: id, parent id and name for each side, the folder flag, state,
 * direction, action, the message id with up to five parameters, and the result.
 */
using Symeza.Sync.LocalResources;
using System;

namespace Symeza.Sync
{
    public class SynchronizationError
    {
        internal Guid Id { get; set; }
        /// <summary>
        /// The only public property here. Every other field can be read and set only inside the
        /// assembly.
        /// </summary>
        public Guid AccessInfoId { get; set; }
        internal string Id1 { get; set; }
        internal string IdParent1 { get; set; }
        internal string Name1 { get; set; }
        internal string Id2 { get; set; }
        internal string IdParent2 { get; set; }
        internal string Name2 { get; set; }
        internal bool IsFolder { get; set; }
        internal SynchronizationState SyncState { get; set; }
        internal DateTime TimeStamp { get; set; }
        internal string State { get; set; }
        internal SynchronizeDirection Direction { get; set; }
        internal ChangeType Action { get; set; }
        internal string MessageId { get; set; }
        internal string Para1 { get; set; }
        internal string Para2 { get; set; }
        internal string Para3 { get; set; }
        internal string Para4 { get; set; }
        internal string Para5 { get; set; }
        internal string Result { get; set; }
        internal string ResultMessage { get; set; }
        internal string LocalPath { get; set; }
        internal string RemotePath { get; set; }

        /// <summary>
        /// Any SyncState whose numeric value is 4 or higher counts as an error, so the order of the
        /// SynchronizationState values decides which states this covers.
        /// </summary>
        internal bool HasError()
        {
            return ((int)this.SyncState >= 4);
        }

        /// <summary>
        /// The integer columns SyncState, Direction and Action are cast straight to their enums,
        /// with no range check. StartTime becomes TimeStamp and MsgId becomes MessageId. LocalPath
        /// and RemotePath are not set here and keep their default.
        /// </summary>
        public static SynchronizationError Create(Symeza.Sync.DataAccess.Models.ItemWithError item)
        {
            return new SynchronizationError()
            {
                Id = item.Id,
                AccessInfoId = item.AccessInfoId,
                Id1 = item.Id1,
                IdParent1 = item.IdParent1,
                Name1 = item.Name1,
                Id2 = item.Id2,
                IdParent2 = item.IdParent2,
                Name2 = item.Name2,
                IsFolder = item.IsFolder,
                SyncState = (SynchronizationState)item.SyncState,
                TimeStamp = item.StartTime,
                State = item.State,
                Direction = (SynchronizeDirection)item.Direction,
                Action = (ChangeType)item.Action,
                MessageId = item.MsgId,
                Para1 = item.Para1,
                Para2 = item.Para2,
                Para3 = item.Para3,
                Para4 = item.Para4,
                Para5 = item.Para5,
                Result = item.Result,
                ResultMessage = item.ResultMessage
            };
        }
    }
}
