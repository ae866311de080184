/*
 * Carries one project space across WCF with its synchronise choice, mapped local name, lock and
 * found flags, optional size and client; every stored property is a DataMember with a public
 * setter, and CanSynchronize is computed from two of them.
 */
using System;
using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// A project space of the server with the account's choice for it; crosses WCF.
    /// </summary>
    [DataContract]
    public class ProjectSpaceData
    {
        /// <summary>
        /// DataContractSerializer does not run this constructor when deserialising; the members are
        /// filled through their setters instead.
        /// </summary>
        public ProjectSpaceData(Guid id, bool synchronize, string projectSpace, string mappedName, bool isLocked, bool found, long? length, string clientName, Guid clientId)
        {
            Id = id;
            Synchronize = synchronize;
            ProjectSpace = projectSpace;
            MappedName = mappedName;
            IsLocked = isLocked;
            Found = found;
            Length = length;
            ClientName = clientName;
            ClientId = clientId;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public bool Synchronize { get; set; }

        [DataMember]
        public string ProjectSpace { get; set; }

        [DataMember]
        public string MappedName { get; set; }

        [DataMember]
        public bool IsLocked { get; set; }

        [DataMember]
        public bool Found { get; set; }

        [DataMember]
        public long? Length { get; set; }

        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public Guid ClientId { get; set; }

        /// <summary>
        /// Not a DataMember, so each side computes it again from Found and IsLocked: Found true
        /// with IsLocked true gives false.
        /// </summary>
        public bool CanSynchronize
        {
            get { return Found && !IsLocked; }
        }
    }
}
