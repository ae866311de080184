extern alias configurator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using configurator::Symeza.Sync.Configuration;
using configurator::Symeza.Sync.Configuration.Helpers;
using configurator::Symeza.Sync.Configuration.Services;
using configurator::Symeza.Sync.Configuration.ViewModels.Controls;
using configurator::Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class ConfigurationTests : IClassFixture<ClientApiTests.Server>
    {
        private readonly StandInServer _Server;

        public ConfigurationTests(ClientApiTests.Server server)
        {
            _Server = server.StandIn;
        }

        private ConnectionControlViewModel Connection(string password)
        {
            var connection = new ConnectionControlViewModel(new ProomApiService(), new DataAccessFactory(), new List<AccessInfo>(), null, null);
            connection.SetAccessInfo(new AccessInfoViewModel(null) { Name = "DefaultAccount", Uri = _Server.Url, UserName = "anna", Password = password, Locale = "en" });
            return connection;
        }

        [Fact]
        public void ServiceCallbacksReachCallbackHandlerThroughClient()
        {
            using (var root = new TestFolder())
            using (var service = new MonoProgram("Symeza.Sync.Service.exe"))
            {
                var handler = CallbackHandler.GetInstance();
                var messages = new List<string>();
                handler.MessageEvent += (s, e) =>
                {
                    lock (messages)
                        messages.Add(e.MessageType + " " + e.Message);
                };
                IConfigurationService client = null;
                MonoProgram.Wait(() =>
                {
                    try
                    {
                        client = Client.GetServiceClientConfiguration(handler, null);
                        client.Register(root.Path, "en");
                        return true;
                    }
                    catch (Exception e) when (e is CommunicationException || e is System.Net.Sockets.SocketException)
                    {
                        return false;
                    }
                }, 60, () => "the service did not answer");

                // Pause: the service reports it through a callback.
                client.Stop(StopMode.Normal);
                MonoProgram.Wait(() => { lock (messages) return messages.Contains("Trace Service stopped"); }, 30, () => string.Join("\n", messages));

                // Exit: the service ends.
                client.CloseApplication();
                MonoProgram.Wait(() => service.HasExited, 60, () => "the service did not end");
                ((ICommunicationObject)client).Abort();
            }
        }

        [Fact]
        public async Task ConnectionCheckAcceptsTheAccountAndRefusesAWrongPassword()
        {
            using (new TestFolder())
            {
                var connection = Connection("wrong");
                Assert.NotNull(await connection.CheckAsync());
                connection.Password = "secret";
                Assert.Null(await connection.CheckAsync());
            }
        }

        [Fact]
        public async Task SavedAccountKeepsItsPasswordEncryptedAndTheServiceReadsIt()
        {
            using (new TestFolder())
            {
                var connection = Connection("secret");
                Assert.Null(await connection.CheckAsync());
                connection.Save();

                var data = new DataAccessFactory().GetProomSyncDataService();
                var stored = data.GetAccessInfos().Single();
                Assert.NotEqual("secret", stored.Password);
                Assert.Equal(new[] { "Alpha", "Beta" }, data.GetProjectSpaces(stored.Id).Select(p => p.Name).OrderBy(n => n));
                using (var tracer = PTrace.getTracer("Tests", typeof(ConfigurationTests)).GetMethodTracer())
                {
                    SyncSettings settings;
                    SyncSettings.Load(data, tracer, new RegistryHandler(), out settings);
                    Assert.Equal("secret", settings.Password);
                    Assert.Equal(_Server.Url, settings.Uri);
                }
            }
        }

        [Fact]
        public async Task ProjectSpacesKeepTheStoredChoiceAndAMissingSpaceComesBackNotFound()
        {
            using (new TestFolder())
            {
                var connection = Connection("secret");
                await connection.CheckAsync();
                connection.Save();
                var data = new DataAccessFactory().GetProomSyncDataService();
                var stored = data.GetAccessInfos().Single();
                var alpha = data.GetProjectSpaces(stored.Id).Single(p => p.Name == "Alpha");
                alpha.Synchronize = true;
                data.UpdateProjectSpaces(stored.Id, 10, new[] { alpha, new ProjectSpace { Id = Guid.NewGuid(), Name = "Gone", MappedName = "", Synchronize = true, Found = true } });

                stored.Password = "secret";
                Guid memberId;
                var spaces = ConnectionControlViewModel.GetProjectSpaces(new ProomApiService(), data, stored, out memberId);
                Assert.True(spaces.Single(p => p.ProjectSpace == "Alpha").Synchronize);
                Assert.False(spaces.Single(p => p.ProjectSpace == "Beta").Synchronize);
                Assert.False(spaces.Single(p => p.ProjectSpace == "Gone").Found);
            }
        }

        [Fact]
        public void MappedNamesOfSpacesDifferingInCaseAreUnique()
        {
            var spaces = new List<ProjectSpace>
            {
                new ProjectSpace { Name = "Plans" },
                new ProjectSpace { Name = "plans" },
                new ProjectSpace { Name = "PLANS", ClientName = "Acme" },
                new ProjectSpace { Name = "Plans 2" },
            };
            foreach (var space in spaces.Take(3))
                ProjectRoomsHelper.SetMappedName(spaces, space);

            var names = spaces.Select(p => p.MappedName ?? p.Name).ToList();
            Assert.Equal(names.Count, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            Assert.Equal("PLANS (Acme)", spaces[2].MappedName);
            Assert.All(spaces.Take(3), p => Assert.Equal(p.MappedName, p.MappedNewName));
        }
    }
}
