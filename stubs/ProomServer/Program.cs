// Stand-in for the remote project-space server that the sync client (Symeza.Proom.ClientApi) talks
// to; the real one cannot be had here. An HttpListener on 127.0.0.1 serving the REST calls the
// client makes, with users, project spaces and file contents kept on disk under the data folder.
//   mono bin/ProomServer.exe --port 8780 --data DIR [--seed seed.json] [--min-client-version 2000]
// The seed file (read when DIR holds no state yet) looks like
//   { "Users": [ { "LoginName": "anna", "Password": "secret", "EMailAddress": "anna@example.org" } ],
//     "ProjectSpaces": [ { "Name": "Alpha", "IsLocked": false, "ClientName": "Client A",
//                          "ClientId": "<guid>", "Members": [ "anna" ] } ] }
// Ids left out are made up; a project space without Members is open to every user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Symeza.Proom.ClientApi;
using Symeza.Proteam.Web.Services.REST;

namespace ProomServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            if (!options.TryGetValue("port", out var port) || !options.TryGetValue("data", out var data))
            {
                Console.Error.WriteLine("usage: ProomServer.exe --port N --data DIR [--seed FILE] [--min-client-version N]");
                return 2;
            }
            options.TryGetValue("seed", out var seed);
            var api = new Api(Store.Open(data, seed), options.TryGetValue("min-client-version", out var min) ? int.Parse(min) : 2000);
            var prefix = "http://127.0.0.1:" + int.Parse(port) + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => api.Handle(context));
            }
        }
    }

    /// <summary>Routes {any base path}/Api/Rest/... to the store.</summary>
    class Api
    {
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        readonly Store _Store;
        readonly int _MinClientVersion;
        readonly ConcurrentDictionary<Guid, Guid> _Sessions = new ConcurrentDictionary<Guid, Guid>();

        public Api(Store store, int minClientVersion)
        {
            _Store = store;
            _MinClientVersion = minClientVersion;
        }

        public void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var answer = Dispatch(context);
                if (answer != null)
                    Reply(response, 200, answer);
            }
            catch (Refusal r)
            {
                TryReply(response, r.HttpStatus, new Status { StatusCode = r.Code, StatusMessage = r.Message });
            }
            catch (Exception ex)
            {
                TryReply(response, 500, new Status { StatusCode = StatusCodes.CommunicationError, StatusMessage = ex.Message });
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.RawUrl, response.StatusCode);
            response.Close();
        }

        /// <summary>A client that went away while it was answered is not an error of the server.</summary>
        private static void TryReply(HttpListenerResponse response, int status, Status answer)
        {
            try
            {
                Reply(response, status, answer);
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException || e is InvalidOperationException)
            {
            }
        }

        private object Dispatch(HttpListenerContext context)
        {
            var request = context.Request;
            var raw = request.RawUrl.Split(new[] { '?' }, 2);
            int at = raw[0].IndexOf("/Api/Rest/", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
                throw new Refusal(404, StatusCodes.Unknown, "No such endpoint.");
            var parts = raw[0].Substring(at + "/Api/Rest/".Length).Split('/');
            // Ids in the path become {id}, so each endpoint is one route.
            var route = request.HttpMethod + " " + string.Join("/", parts.Select(p => Guid.TryParse(p, out _) ? "{id}" : p));
            var id = parts.Select(p => Guid.TryParse(p, out var g) ? g : Guid.Empty).FirstOrDefault(g => g != Guid.Empty);
            var query = Query(raw.Length > 1 ? raw[1] : string.Empty);

            switch (route)
            {
                case "GET ServiceInfo":
                    int.TryParse(request.Headers[Connection.ClientVersionHeader], out var version);
                    return new ServiceInfo { ClientCode = request.Headers[Connection.ClientVersionHeader], ServiceVersion = "stand-in 1", ClientIsCompatible = version >= _MinClientVersion };
                case "POST Login":
                    var login = Read<LoginRequest>(request);
                    var user = _Store.Login(login.LoginName, login.Password);
                    var session = Guid.NewGuid();
                    _Sessions[session] = user.Id;
                    return new LoginResult { SessionId = session, Member = new MemberInfo { Id = user.Id, LoginName = user.LoginName, EMailAddress = user.EMailAddress } };
            }

            var member = Member(request);
            switch (route)
            {
                case "POST Logout":
                    _Sessions.TryRemove(Guid.Parse(request.Headers[Connection.SessionHeader]), out _);
                    return new Status();
                case "GET ProjectSpaces":
                    return _Store.GetProjectSpaces(member);
                case "GET Sync/ProjectSpaces/{id}/Items":
                    return _Store.GetSyncItems(member, id);
                case "GET Sync/Items/{id}":
                    return _Store.GetSyncItem(member, id);
                case "POST Folders":
                    var folder = Read<ContentItem>(request);
                    return new ContentResult { ItemId = _Store.CreateFolder(member, folder.ParentFolderId, folder.Name) };
                case "POST Files":
                    return Upload(request, member, query);
                case "GET Files/{id}/Content":
                    Download(context.Response, _Store.GetContent(member, id));
                    return null;
                case "GET Files/{id}/Link":
                    _Store.GetContent(member, id);
                    return new DownloadInfo { Url = "http://" + request.Url.Authority + raw[0].Substring(0, at) + "/Api/Rest/Files/" + id + "/Content" };
                case "PUT Items/{id}":
                    var target = Read<ContentItem>(request);
                    _Store.Move(member, id, target.ParentFolderId, target.Name);
                    return new ContentResult { ItemId = id };
                case "DELETE Items/{id}":
                    _Store.Delete(member, id);
                    return new ContentResult { ItemId = id };
            }
            throw new Refusal(404, StatusCodes.Unknown, "No such endpoint.");
        }

        private User Member(HttpListenerRequest request)
        {
            if (Guid.TryParse(request.Headers[Connection.SessionHeader], out var session) && _Sessions.TryGetValue(session, out var userId))
            {
                var user = _Store.UserById(userId);
                if (user != null)
                    return user;
            }
            throw new Refusal(401, StatusCodes.MissingRights, "Not logged in.");
        }

        /// <summary>Reads the body into a file first, so a refusal never cuts the client off mid-upload.</summary>
        private FileUploadInfo Upload(HttpListenerRequest request, User member, Dictionary<string, string> query)
        {
            query.TryGetValue("parentFolderId", out var parent);
            query.TryGetValue("name", out var name);
            Guid? itemId = query.TryGetValue("itemId", out var item) ? Guid.Parse(item) : (Guid?)null;
            var upload = _Store.ContentPath(Guid.NewGuid()) + ".part";
            try
            {
                using (var file = File.Create(upload))
                    request.InputStream.CopyTo(file);
                if (request.ContentLength64 >= 0 && new FileInfo(upload).Length != request.ContentLength64)
                    throw new Refusal(400, StatusCodes.CommunicationError, "The upload is incomplete.");
                return _Store.CommitUpload(member, parent == null ? Guid.Empty : Guid.Parse(parent), name, itemId, upload);
            }
            finally
            {
                File.Delete(upload);
            }
        }

        private static void Download(HttpListenerResponse response, string path)
        {
            using (var file = File.OpenRead(path))
            {
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = file.Length;
                file.CopyTo(response.OutputStream);
            }
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), JsonSettings) ?? throw new JsonException("Empty body.");
        }

        private static void Reply(HttpListenerResponse response, int status, object body)
        {
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonSettings));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        private static Dictionary<string, string> Query(string query)
        {
            return query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
        }
    }
}
