/*
 * Tests the client API and the setup's URL check against a StandInServer started from Seed. The
 * class fixture starts one such server for the tests of a class and disposes it afterwards. The
 * incompatibility test starts a second server with a minimum client version of 2001, so the
 * handshake fails.
 */
using System;
using Symeza.Proom.ClientApi;
using Symeza.Sync.Setup.Functoid;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class ClientApiTests : IClassFixture<ClientApiTests.Server>
    {
        /// <summary>
        /// Anna belongs to Alpha and Beta, ben to Beta and Gamma, and Beta is locked;
        /// ConfigurationTests relies on anna/secret seeing exactly Alpha and Beta.
        /// </summary>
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

        [Fact]
        public void AnIncompatibleServerGivesNotCompatibleException()
        {
            using (var server = new StandInServer(Seed, "--min-client-version 2001"))
            {
                var ex = Assert.Throws<NotCompatibleException>(() => Connection.Create(new ConnectionSettings { Url = server.Url, Login = "anna", Password = "secret" }));
                Assert.Equal(server.Url, ex.Url);
                Assert.Equal(Connection.ClientVersion, ex.ApplicationKey);
                // The setup's check reports the same server as Failed rather than throwing.
                Assert.Equal("Failed", new Url().CheckUrl(server.Url));
            }
        }

        [Fact]
        public void SetupCheckUrlAnswersOk()
        {
            // More calls than the connections a host is given at once.
            for (int i = 0; i < 3; i++)
                Assert.Equal("OK", new Url().CheckUrl(_Server.Url));
        }
    }
}
