using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Proom.ClientApi
{
    /// <summary>
    /// A logged-in session with the server over HTTP and JSON ({Url}/Api/Rest/...). Every call sets
    /// LastMethodResultState; calls that return data return null when they fail.
    /// </summary>
    public class Connection : IDisposable
    {
        /// <summary>The client version sent with every request; the server says whether it accepts it.</summary>
        public const string ClientVersion = "2000";
        public const string ClientVersionHeader = "x-Proom-Client-Version";
        public const string SessionHeader = "x-Proom-Session";
        public const string UserAgent = "PROOM API";

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        private readonly string _BaseUrl;
        private Guid? _SessionId;

        private Connection(ConnectionSettings settings)
        {
            Settings = (ConnectionSettings)settings.Clone();
            _BaseUrl = (settings.Url ?? string.Empty).TrimEnd('/') + "/Api/Rest/";
            LastMethodResultState = new MethodResultState(nameof(Create));
        }

        public ConnectionSettings Settings { get; }

        public MethodResultState LastMethodResultState { get; private set; }

        /// <summary>The logged-in member; null when the login failed.</summary>
        public MemberInfo Member { get; private set; }

        public bool IsLoggedIn => _SessionId != null;

        /// <summary>
        /// Asks the server whether it accepts this client, then logs in. A refused login or an
        /// unreachable server gives a connection that is not logged in, with LastMethodResultState
        /// saying why.
        /// </summary>
        /// <exception cref="NotCompatibleException">the server refuses this client version</exception>
        public static Connection Create(ConnectionSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            var connection = new Connection(settings);
            var info = connection.Send<ServiceInfo>("ServiceInfo", "GET", "ServiceInfo", null);
            if (info == null)
                return connection;
            if (!info.ClientIsCompatible)
                throw new NotCompatibleException(settings.Url, info.ClientCode ?? ClientVersion);
            var login = connection.Send<LoginResult>("Login", "POST", "Login",
                new LoginRequest { LoginName = settings.Login, Password = settings.Password, Locale = settings.Locale });
            if (login != null)
            {
                connection._SessionId = login.SessionId;
                connection.Member = login.Member;
            }
            return connection;
        }

        /// <summary>
        /// The project spaces the member may see; memberId is the logged-in member's id (empty when
        /// not logged in). progress gets the running number of each space read.
        /// </summary>
        public IEnumerable<ProjectSpaceInfoWithClient> GetProjectSpaces(out Guid memberId, Action<int> progress)
        {
            memberId = Member?.Id ?? Guid.Empty;
            var spaces = Send<List<ProjectSpaceInfoWithClient>>(nameof(GetProjectSpaces), "GET", "ProjectSpaces", null);
            if (spaces != null && progress != null)
            {
                for (int i = 1; i <= spaces.Count; i++)
                    progress(i);
            }
            return spaces;
        }

        /// <summary>Logs out; the connection cannot be used afterwards.</summary>
        public void Dispose()
        {
            if (_SessionId == null)
                return;
            Send<Status>("Logout", "POST", "Logout", null);
            _SessionId = null;
            Member = null;
        }

        /// <summary>Sends body (if any) as JSON and reads a JSON answer of type T.</summary>
        internal T Send<T>(string method, string httpMethod, string path, object body) where T : class
        {
            var state = Begin(method);
            try
            {
                var request = CreateRequest(httpMethod, path);
                if (body != null)
                {
                    var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonSettings));
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
                else if (httpMethod == "POST")
                {
                    // Without a length the server's HttpListener answers 411 (Logout).
                    request.ContentLength = 0;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    state.HttpStatus = (int)response.StatusCode;
                    return JsonConvert.DeserializeObject<T>(ReadText(response), JsonSettings);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is JsonException)
            {
                Fail(state, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends size bytes of content as the raw body, reporting the bytes sent to progress and
        /// asking cancelled before each block; a cancel aborts the request (UploadIsCancelled).
        /// </summary>
        internal T SendContent<T>(string method, string path, Stream content, long size, Action<long> progress, Func<bool> cancelled) where T : class
        {
            var state = Begin(method);
            bool stopped = false;
            try
            {
                var request = CreateRequest("POST", path);
                request.ContentType = "application/octet-stream";
                request.ContentLength = size;
                request.AllowWriteStreamBuffering = false;
                using (var body = request.GetRequestStream())
                {
                    var buffer = new byte[81920];
                    long sent = 0;
                    int read;
                    while (sent < size && (read = content.Read(buffer, 0, (int)Math.Min(buffer.Length, size - sent))) > 0)
                    {
                        if (cancelled != null && cancelled())
                        {
                            stopped = true;
                            request.Abort();
                            break;
                        }
                        body.Write(buffer, 0, read);
                        sent += read;
                        progress?.Invoke(sent);
                    }
                }
                if (!stopped)
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        state.HttpStatus = (int)response.StatusCode;
                        return JsonConvert.DeserializeObject<T>(ReadText(response), JsonSettings);
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is JsonException)
            {
                if (!stopped)
                    Fail(state, ex);
            }
            if (stopped)
                state.SetError(StatusCodes.UploadIsCancelled, "The upload was cancelled.");
            return null;
        }

        /// <summary>Opens the raw answer of a GET; the caller disposes the stream.</summary>
        internal Stream OpenRead(string method, string path)
        {
            var state = Begin(method);
            try
            {
                var response = (HttpWebResponse)CreateRequest("GET", path).GetResponse();
                state.HttpStatus = (int)response.StatusCode;
                return response.GetResponseStream();
            }
            catch (WebException ex)
            {
                Fail(state, ex);
                return null;
            }
        }

        internal string Url(string path)
        {
            return _BaseUrl + path;
        }

        private MethodResultState Begin(string method)
        {
            var state = new MethodResultState(method);
            LastMethodResultState = state;
            return state;
        }

        private HttpWebRequest CreateRequest(string httpMethod, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(path));
            request.Method = httpMethod;
            request.UserAgent = UserAgent;
            request.Accept = "application/json";
            request.ContentType = "application/json; charset=utf-8";
            request.Headers.Add(ClientVersionHeader, ClientVersion);
            if (_SessionId != null)
                request.Headers.Add(SessionHeader, _SessionId.ToString());
            request.ServicePoint.Expect100Continue = false;
            return request;
        }

        /// <summary>Takes the Status the server sent with an error answer, else one made from the HTTP status.</summary>
        private static void Fail(MethodResultState state, Exception ex)
        {
            state.Exception = ex;
            var response = (ex as WebException)?.Response as HttpWebResponse;
            if (response == null)
            {
                state.SetError(StatusCodes.CommunicationError, ex.Message);
                return;
            }
            using (response)
            {
                state.HttpStatus = (int)response.StatusCode;
                Status status = null;
                try
                {
                    status = JsonConvert.DeserializeObject<Status>(ReadText(response), JsonSettings);
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                }
                if (status != null && status.StatusCode != StatusCodes.OK && status.StatusCode != StatusCodes.Unknown)
                    state.SetError(status.StatusCode, status.StatusMessage);
                else
                    state.SetError(CodeOf(response.StatusCode), response.StatusDescription);
            }
        }

        private static StatusCodes CodeOf(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return StatusCodes.MissingRights;
                case HttpStatusCode.NotFound:
                    return StatusCodes.FileNotExists;
                default:
                    return StatusCodes.CommunicationError;
            }
        }

        private static string ReadText(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
