/*
 * Pairs an access code with a public key in one plain data holder.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class AccessInfo
    {
        public string AccessCode { get; set; }

        public string PublicKey { get; set; }
    }
}
