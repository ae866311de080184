/*
 * Carries the name, license and account manager used to create a client.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class ClientCreationRequest
    {
        public string ClientName { get; set; }

        public string License { get; set; }

        public MemberRequest AccountManager { get; set; }
    }
}
