using System.Runtime.Serialization;

namespace Symeza.Sync
{
    /// <summary>
    /// A server link to a file, or the reason there is none; crosses WCF.
    /// </summary>
    [DataContract]
    public class FileLinkResult
    {
        [DataMember]
        public string Link { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A provider as the configurator describes it (SetProviders).
    /// </summary>
    [DataContract]
    public class ProviderDescription
    {
    }
}
