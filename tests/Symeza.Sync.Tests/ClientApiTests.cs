using System;
using System.IO;
using System.Linq;
using Symeza.Proom.ClientApi;
using Symeza.Proom.ClientApi.Sync;
using Symeza.Proteam.Web.Services.REST;
using Symeza.Sync.Setup.Functoid;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class ClientApiTests : IClassFixture<ClientApiTests.Server>
    {
        public const string Seed = @"{
  ""Users"": [ { ""LoginName"": ""anna"", ""Password"": ""secret"" }, { ""LoginName"": ""ben"", ""Password"": ""other"" } ],
  ""ProjectSpaces"": [
    { ""Name"": ""Alpha"", ""ClientName"": ""Client A"", ""ClientId"": ""11111111-1111-1111-1111-111111111111"", ""Members"": [ ""anna"" ] },
    { ""Name"": ""Beta"", ""IsLocked"": true, ""Members"": [ ""anna"", ""ben"" ] },
    { ""Name"": ""Gamma"", ""Members"": [ ""ben"" ] } ] }";

        public sealed class Server : IDisposable
        {
            public StandInServer StandIn { get; } = new StandInServer(Seed);

            public void Dispose() => StandIn.Dispose();
        }

        private readonly StandInServer _Server;

        public ClientApiTests(Server server)
        {
            _Server = server.StandIn;
        }

        private Connection Connect(string password = "secret")
        {
            return Connection.Create(new ConnectionSettings { Url = _Server.Url, Login = "anna", Password = password, Locale = "en" });
        }

        [Fact]
        public void CreateLogsInAndAWrongPasswordIsRefused()
        {
            using (var connection = Connect())
            {
                Assert.False(connection.LastMethodResultState.HasError());
                Assert.True(connection.IsLoggedIn);
                Assert.Equal("anna", connection.Member.LoginName);
            }
            using (var refused = Connect("wrong"))
            {
                Assert.False(refused.IsLoggedIn);
                Assert.True(refused.LastMethodResultState.HasError());
                Assert.Equal(401, refused.LastMethodResultState.HttpStatus);
                Assert.Equal(StatusCodes.MissingRights, refused.LastMethodResultState.StatusCode);
            }
        }

        [Fact]
        public void AnIncompatibleServerGivesNotCompatibleException()
        {
            using (var server = new StandInServer(Seed, "--min-client-version 2001"))
            {
                var ex = Assert.Throws<NotCompatibleException>(() => Connection.Create(new ConnectionSettings { Url = server.Url, Login = "anna", Password = "secret" }));
                Assert.Equal(server.Url, ex.Url);
                Assert.Equal(Connection.ClientVersion, ex.ApplicationKey);
                Assert.Equal("Failed", new Url().CheckUrl(server.Url));
            }
        }

        [Fact]
        public void SetupCheckUrlAnswersOk()
        {
            Assert.Equal("OK", new Url().CheckUrl(_Server.Url));
        }

        [Fact]
        public void GetProjectSpacesReturnsTheSeededSpacesAndTheMemberId()
        {
            using (var connection = Connect())
            {
                var spaces = connection.GetProjectSpaces(out var memberId, p => { }).ToList();
                Assert.False(connection.LastMethodResultState.HasError());
                Assert.Equal(connection.Member.Id, memberId);
                Assert.NotEqual(Guid.Empty, memberId);
                Assert.Equal(new[] { "Alpha", "Beta" }, spaces.Select(s => s.Name));
                Assert.Equal("Client A", spaces[0].ClientName);
                Assert.Equal(Guid.Parse("11111111-1111-1111-1111-111111111111"), spaces[0].ClientId);
                Assert.True(spaces[1].IsLocked);
                Assert.NotEqual(Guid.Empty, spaces[0].ItemId);
            }
        }

        [Fact]
        public void AnUploadThenADownloadReturnsTheSameBytesAndANewVersion()
        {
            using (var connection = Connect())
            {
                var alpha = connection.GetProjectSpaces(out _, null).First(s => s.Name == "Alpha");
                var first = Upload(connection, alpha.ItemId, null, new byte[] { 1, 2, 3 });
                Assert.Equal(StatusCodes.OK, first.Status.StatusCode);
                var item = connection.GetSyncItems(alpha.Id).Single(i => i.ItemId == first.ItemId);
                Assert.Equal(first.VersionId, item.FileVersionId);
                Assert.Equal(alpha.ItemId, item.ParentId);

                var bytes = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
                long sent = 0;
                var second = connection.Upload(alpha.ItemId, item.Name, item.ItemId, new MemoryStream(bytes), bytes.Length, n => sent = n, () => false);
                Assert.Equal(first.ItemId, second.ItemId);
                Assert.NotEqual(first.VersionId, second.VersionId);
                Assert.Equal(bytes.Length, sent);
                var changed = connection.GetSyncItem(item.ItemId);
                Assert.Equal(second.VersionId, changed.FileVersionId);
                Assert.True(changed.Modified > item.Modified);
                Assert.Equal(bytes.Length, changed.Bytes);
                using (var download = connection.Download(item.ItemId))
                using (var copy = new MemoryStream())
                {
                    download.CopyTo(copy);
                    Assert.Equal(bytes, copy.ToArray());
                }
            }
        }

        [Fact]
        public void AMoveBetweenProjectSpacesIsRefused()
        {
            using (var connection = Connect())
            {
                var spaces = connection.GetProjectSpaces(out _, null).ToList();
                var folder = connection.CreateFolder(spaces[0].ItemId, "Move me " + Guid.NewGuid().ToString("N"));
                Assert.Equal(StatusCodes.OK, folder.Status.StatusCode);

                var result = connection.Move(folder.ItemId, spaces[1].ItemId, "Moved");
                Assert.Equal(StatusCodes.MoveBetweenProjectRoomsNotAllowed, result.Status.StatusCode);
                Assert.Equal(409, connection.LastMethodResultState.HttpStatus);
                Assert.Equal(StatusCodes.MoveProjectNotAllowed, connection.Move(spaces[0].ItemId, spaces[1].ItemId, "Alpha").Status.StatusCode);
                Assert.Equal(spaces[0].ItemId, connection.GetSyncItem(folder.ItemId).ParentId);

                Assert.Null(connection.GetSyncItem(Guid.NewGuid()));
                Assert.Equal(404, connection.LastMethodResultState.HttpStatus);
            }
        }

        private static FileUploadInfo Upload(Connection connection, Guid parent, Guid? itemId, byte[] bytes)
        {
            return connection.Upload(parent, "file " + Guid.NewGuid().ToString("N") + ".txt", itemId, new MemoryStream(bytes), bytes.Length, null, null);
        }
    }
}
