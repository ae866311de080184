using System;
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Proom.ClientApi
{
    /// <summary>Body of POST /Api/Rest/Login.</summary>
    public class LoginRequest
    {
        public string LoginName { get; set; }

        public string Password { get; set; }

        public string Locale { get; set; }
    }

    /// <summary>Answer to a login: the session id sent with every later call, and the member.</summary>
    public class LoginResult
    {
        public Guid SessionId { get; set; }

        public MemberInfo Member { get; set; }
    }
}
