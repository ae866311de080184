using System;

namespace Symeza.Proom.ClientApi
{
    /// <summary>
    /// The server at Url does not accept this client; ApplicationKey is the client code it judged.
    /// </summary>
    public class NotCompatibleException : Exception
    {
        public NotCompatibleException(string url, string applicationKey)
            : base(string.Format("The server at {0} does not accept client {1}.", url, applicationKey))
        {
            Url = url;
            ApplicationKey = applicationKey;
        }

        public string Url { get; }

        public string ApplicationKey { get; }
    }
}
