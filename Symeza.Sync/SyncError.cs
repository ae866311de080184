/*
 * Holds the details of one failed item in a data contract. Only members marked DataMember are
 * serialized, so a new property needs the attribute to reach the configurator.
 */
using System;
using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// An item whose synchronisation failed, as the configurator lists it.
    /// </summary>
    [DataContract]
    public class SyncError
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string AdvanceMessage { get; set; }

        [DataMember]
        public string Action { get; set; }

        [DataMember]
        public string AccountName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Upload and IsFolder are plain flags set by whoever builds the error; nothing here
        /// derives them from Action or Path.
        /// </summary>
        [DataMember]
        public bool Upload { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }
    }
}
