/*
 * Copies a transfer's size, byte count and cancel flag into a data contract tagged with a Guid,
 * and derives Percent from that copy.
 */
using System;
using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// A copy of a transfer's progress; crosses WCF.
    /// </summary>
    [DataContract]
    public class FileProgressEventArgs : EventArgs
    {
        public FileProgressEventArgs()
        {
        }

        public FileProgressEventArgs(Guid id, FileOperationState state)
        {
            Id = id;
            Size = state.Size;
            CountTransferedBytes = state.CountTransferedBytes;
            // A snapshot: later changes to the state object do not show in these values.
            IsCancelled = state.IsCancelled();
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long CountTransferedBytes { get; set; }

        [DataMember]
        public bool IsCancelled { get; set; }

        /// <summary>
        /// A fraction from 0 to 1.
        /// </summary>
        public double Percent
        {
            // Example: 250 of 1000 bytes gives 0.25; a size of 0 gives 1, so an empty file reads
            // as complete and nothing is divided by zero.
            get { return Size > 0 ? (double)CountTransferedBytes / Size : 1; }
        }
    }
}
