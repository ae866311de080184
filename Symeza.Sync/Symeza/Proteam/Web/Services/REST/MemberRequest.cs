namespace Symeza.Proteam.Web.Services.REST
{
    /// <summary>
    /// The member to create together with a client (ClientCreationRequest.AccountManager).
    /// </summary>
    public class MemberRequest
    {
        public string LoginName { get; set; }

        public string EMailAddress { get; set; }
    }
}
