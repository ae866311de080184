/*
 * Reports a client code, the service version and whether the client is compatible.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class ServiceInfo
    {
        public string ClientCode { get; set; }

        public string ServiceVersion { get; set; }

        public bool ClientIsCompatible { get; set; }
    }
}
