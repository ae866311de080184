/*
 * Exercises the configurator, loaded under the extern alias configurator, against the seeded
 * StandInServer of ClientApiTests. The connection view model checks and stores an account, the
 * data services read it back with the password decrypted, and project-space lists merge stored
 * choices with the server's. Tests that touch storage run inside a fresh TestFolder, so accounts
 * and databases start empty. One test runs the service program from a copied bin folder and drives
 * it from a second application domain. The rest cover mapped names, command and busy-state
 * recovery, to-do list merging and message display.
 */
extern alias configurator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using configurator::Symeza.Sync.Configuration;
using configurator::Symeza.Sync.Configuration.Helpers;
using configurator::Symeza.Sync.Configuration.Services;
using configurator::Symeza.Sync.Configuration.ViewModels;
using configurator::Symeza.Sync.Configuration.ViewModels.Collections;
using configurator::Symeza.Sync.Configuration.ViewModels.Controls;
using configurator::Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Symeza.ViewModel;
using Xunit;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// xUnit gives this class its own ClientApiTests.Server instance, with the same seed but a
    /// separate server.
    /// </summary>
    public class ConfigurationTests : IClassFixture<ClientApiTests.Server>
    {
        private readonly StandInServer _Server;

        public ConfigurationTests(ClientApiTests.Server server)
        {
            _Server = server.StandIn;
        }

        /// <summary>
        /// Builds a connection dialog model with no known accounts, for anna at the fixture's
        /// server; only the password varies, so callers can try a wrong one and a right one.
        /// </summary>
        private ConnectionControlViewModel Connection(string password)
        {
            var connection = new ConnectionControlViewModel(new ProomApiService(), new DataAccessFactory(), new List<AccessInfo>(), null, null);
            connection.SetAccessInfo(new AccessInfoViewModel(null) { Name = "DefaultAccount", Uri = _Server.Url, UserName = "anna", Password = password, Locale = "en" });
            return connection;
        }

        /// <summary>
        /// The account as the connection dialog's OK stores it, read back.
        /// </summary>
        private async Task<AccessInfo> CheckAndSave(DataAccess.Interfaces.IProomSyncDataService data)
        {
            var connection = Connection("secret");
            // CheckAsync gives null when the server accepts the account, as the wrong-password
            // test shows. Single then requires the save to have stored exactly one account, which
            // holds only in a fresh TestFolder.
            Assert.Null(await connection.CheckAsync());
            connection.Save();
            return data.GetAccessInfos().Single();
        }

        /// <summary>
        /// The configurator's end of the connection to the service, in an application domain whose
        /// configuration is the configurator's own (it names the service's port).
        /// </summary>
        public sealed class ConfiguratorSide : MarshalByRefObject
        {
            /// <summary>
            /// Filled by the handler's events and read by Received from the test, both under the
            /// lock.
            /// </summary>
            private readonly List<string> _Events = new List<string>();
            private IConfigurationService _Service;

            /// <summary>
            /// Records each message as its type and text joined by a space, and each second-start
            /// notice as "another start". It then keeps trying to connect and register the folder
            /// until no communication or socket error is thrown, giving up with the message after
            /// the wait of 60. Other exceptions are not caught here.
            /// </summary>
            public void Register(string folder)
            {
                var handler = CallbackHandler.GetInstance();
                handler.MessageEvent += (s, e) => Add(e.MessageType + " " + e.Message);
                handler.ProcessAnotherAttemptToStartSyncAppEvent += (s, e) => Add("another start");
                MonoProgram.Wait(() =>
                {
                    try
                    {
                        _Service = Client.GetServiceClientConfiguration(handler, null);
                        _Service.Register(folder, "en");
                        return true;
                    }
                    catch (Exception e) when (e is CommunicationException || e is System.Net.Sockets.SocketException)
                    {
                        return false;
                    }
                }, 60, () => "the service did not answer");
            }

            /// <summary>
            /// The service answers a normal stop with a Trace message reading "Service stopped",
            /// which the test waits for.
            /// </summary>
            public void Pause() => _Service.Stop(StopMode.Normal);

            public void Exit() => _Service.CloseApplication();

            public bool Received(string e)
            {
                lock (_Events)
                    return _Events.Contains(e);
            }

            private void Add(string e)
            {
                lock (_Events)
                    _Events.Add(e);
            }
        }

        [Fact]
        public void ServiceCallbacksReachCallbackHandlerThroughClient()
        {
            using (var root = new TestFolder())
            using (var bin = new TestFolder(false))
            {
                // CopyBin fills bin with a configuration tied to a free port pair. The new domain
                // reads the copied Symeza.Sync.Configuration.exe.config, so its client reaches
                // this service.
                ServiceRun.CopyBin(bin.Path, ServiceRun.FreePortPair());
                var domain = AppDomain.CreateDomain("configurator", null, new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = Path.Combine(bin.Path, "Symeza.Sync.Configuration.exe.config")
                });
                try
                {
                    using (var service = new MonoProgram(bin.Path, "Symeza.Sync.Service.exe"))
                    {
                        // Created inside the new domain and returned as a proxy, so Register and
                        // the callbacks run with that domain's configuration.
                        var configurator = (ConfiguratorSide)domain.CreateInstanceAndUnwrap(typeof(ConfiguratorSide).Assembly.FullName, typeof(ConfiguratorSide).FullName);
                        configurator.Register(root.Path);

                        // A second start of the service is passed on (the status window comes up).
                        using (new MonoProgram(bin.Path, "Symeza.Sync.Service.exe"))
                            MonoProgram.Wait(() => configurator.Received("another start"), 60, () => "no notice of the second start");
                        // Pause: the service reports it.
                        configurator.Pause();
                        MonoProgram.Wait(() => configurator.Received("Trace Service stopped"), 30, () => "no notice of the pause");

                        // Exit: the service ends.
                        configurator.Exit();
                        MonoProgram.Wait(() => service.HasExited, 60, () => "the service did not end");
                    }
                }
                finally
                {
                    // Unloading in finally frees the domain even when a wait fails; the service
                    // process has been disposed by then.
                    AppDomain.Unload(domain);
                }
            }
        }

        [Fact]
        public async Task ConnectionCheckAcceptsTheAccountAndRefusesAWrongPassword()
        {
            using (new TestFolder())
            {
                var connection = Connection("wrong");
                // A wrong password gives a non-null result; after the password is corrected on the
                // same model, the check passes with null.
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
                var data = new DataAccessFactory().GetProomSyncDataService();
                var stored = await CheckAndSave(data);
                // The stored password differs from the plain text, yet SyncSettings.Load gives
                // back "secret": storage holds it encrypted and the loading side decrypts it.
                Assert.NotEqual("secret", stored.Password);
                // Alpha and Beta are anna's spaces in the seed; Gamma belongs to ben only.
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
                var data = new DataAccessFactory().GetProomSyncDataService();
                var stored = await CheckAndSave(data);
                var alpha = data.GetProjectSpaces(stored.Id).Single(p => p.Name == "Alpha");
                alpha.Synchronize = true;
                // Stores Alpha as chosen, plus a space Gone that the server does not know, marked
                // as found, to see how the next read treats it.
                data.UpdateProjectSpaces(stored.Id, 10, new[] { alpha, new ProjectSpace { Id = Guid.NewGuid(), Name = "Gone", MappedName = "", Synchronize = true, Found = true } });

                // The stored account holds the encrypted password, so the plain one is put back
                // before GetProjectSpaces contacts the server.
                stored.Password = "secret";
                Guid memberId;
                var spaces = ConnectionControlViewModel.GetProjectSpaces(new ProomApiService(), data, stored, out memberId);
                // The stored choice survives for Alpha, Beta comes from the server unchosen, and
                // Gone is kept but flagged as not found.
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
            // Only the three names that clash when case is ignored are passed in; for Plans 2 the
            // ?? below falls back to Name if it has no mapped name.
            foreach (var space in spaces.Take(3))
                ProjectRoomsHelper.SetMappedName(spaces, space);

            var names = spaces.Select(p => p.MappedName ?? p.Name).ToList();
            Assert.Equal(names.Count, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            // The space with a client name is told apart by that name in brackets.
            Assert.Equal("PLANS (Acme)", spaces[2].MappedName);
            Assert.All(spaces.Take(3), p => Assert.Equal(p.MappedName, p.MappedNewName));
        }

        [Fact]
        public async Task ProjectSpacesWhoseSaveFailsLeaveThePanelNotBusy()
        {
            using (new TestFolder())
            {
                // The root's databases were never created: the update fails.
                var panel = new ProjectspaceControlViewModel(new DataAccessFactory(), false);
                // An account id that was never stored, with SizeLimit switched off, gives the save
                // something to write. Because the databases are missing, the write throws, and
                // IsBusy must still be reset afterwards.
                panel.SetAccessInfo(new AccessInfoViewModel(null) { Id = Guid.NewGuid(), MaxSynchronizeFileSize = 5 });
                panel.SizeLimit = false;
                await Assert.ThrowsAnyAsync<Exception>(() => panel.SaveCommand.ExecuteAsync());
                Assert.False(panel.IsBusy);
            }
        }

        [Fact]
        public void AsyncCommandWhoseAfterActionThrowsCanRunAgain()
        {
            // An empty action with an after-action that throws. The test waits up to the limit of
            // 10 for CanExecute to turn true again, showing that the failure did not leave the
            // command disabled.
            var command = new AsyncRelayCommand(o => { }, null, o => throw new InvalidOperationException("after"));
            // Started from a thread without a synchronization context (no WPF requery here).
            var starter = new System.Threading.Thread(() => command.Execute(null));
            starter.Start();
            starter.Join();
            MonoProgram.Wait(() => command.CanExecute(null), 10, () => "the command stayed disabled");
        }

        [Fact]
        public void PendingTransfersFindTheRowsOfAMergedList()
        {
            var item = new SyncOperationInformation { Id = Guid.NewGuid(), Name = "report.txt" };
            var list = new ProvidersToDoList(new List<SyncOperationInformation> { item }, null);
            Assert.NotNull(list.Find(item.Id));
            // Merging a list that holds the same item keeps one row, and Find must return that row
            // from the merged list.
            list.Merge(new ProvidersToDoList(new List<SyncOperationInformation> { item }, null));
            Assert.Same(list.Single(), list.Find(item.Id));
        }

        /// <summary>
        /// The status window's part: what the main model asks it to show.
        /// </summary>
        private sealed class StatusView : configurator::ISynchronizeProcessView
        {
            /// <summary>
            /// Each call appends its kind and message; titles are dropped, so tests compare only
            /// what the user reads.
            /// </summary>
            public readonly List<string> Shown = new List<string>();

            public void ShowError(string title, string message) => Shown.Add("error " + message);

            public void ShowInfo(string title, string infoMessage) => Shown.Add("info " + infoMessage);

            public void OnDataLoaded()
            {
            }
        }

        [Fact]
        public async Task AnEmptyInformationMessageShowsNoBalloon()
        {
            var view = new StatusView();
            // Created off the test's synchronization context, so the callbacks reach the view at once.
            await Task.Run(() => new MainViewModel(view));
            // The shared CallbackHandler passes messages on to the model created above. An empty
            // message must produce nothing, leaving only the info entry for "done".
            CallbackHandler.GetInstance().ShowMessage("");
            CallbackHandler.GetInstance().ShowMessage("done");
            Assert.Equal(new[] { "info done" }, view.Shown);
        }
    }
}
