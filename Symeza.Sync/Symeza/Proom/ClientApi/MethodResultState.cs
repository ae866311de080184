using System;
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Proom.ClientApi
{
    /// <summary>
    /// The outcome of a connection's last call: the server's Status (or one made from the HTTP
    /// status or the network error), the HTTP status code (0 when no answer came) and the exception.
    /// </summary>
    public class MethodResultState : Status
    {
        public MethodResultState(string method)
        {
            Method = method;
        }

        /// <summary>The name of the call this state belongs to.</summary>
        public string Method { get; }

        public int HttpStatus { get; set; }

        public Exception Exception { get; set; }

        public bool HasError()
        {
            return StatusCode != StatusCodes.OK;
        }

        public void ClearError()
        {
            StatusCode = StatusCodes.OK;
            StatusMessage = string.Empty;
            HttpStatus = 0;
            Exception = null;
        }

        internal void SetError(StatusCodes code, string message)
        {
            StatusCode = code;
            StatusMessage = message;
        }

        /// <summary>A copy as a plain Status, for the results that carry one.</summary>
        internal Status ToStatus()
        {
            return new Status { StatusCode = StatusCode, StatusMessage = StatusMessage };
        }

        public string Trace()
        {
            return string.Format("{0}: {1} (HTTP {2}) {3}{4}", Method, StatusCode, HttpStatus, StatusMessage,
                Exception == null || Exception.Message == StatusMessage ? string.Empty : " " + Exception.Message);
        }
    }
}
