using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// The state of one local file for the Explorer extension; crosses WCF.
    /// </summary>
    [DataContract]
    public class SynchronizationStateResult
    {
        [DataMember]
        public SynchronizationState State { get; set; }
    }
}
