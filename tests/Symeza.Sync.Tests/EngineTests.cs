/*
 * Tests the synchronisation engine. End-to-end runs drive a Synchronizer between a local folder
 * and a StandInServer project space. Unit checks cover the change direction of a state record, the
 * cache that marks records deleted, cleanup of old operation steps, message keys and loading of
 * enabled accounts. The Engine helper sets up databases, account and connection once; each Run
 * builds a new synchronizer and repeats refresh and synchronise until it is done. Side 2 of a
 * record is the server, whose item id is the record's Id2, and side 1 is the local folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Symeza.ProSystem.Trace;
using Symeza.Proom.ClientApi;
using Symeza.Proom.ClientApi.Sync;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Crypting = Symeza.Sync.Proom.Crypting;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class EngineTests
    {
        private static readonly PTracer Log = PTrace.getTracer("Symeza.Sync.Tests", typeof(EngineTests));

        /// <summary>
        /// Builds a record with side ids a and b; a side counts as changed when its Version differs
        /// from its LastSyncVersion.
        /// </summary>
        private static SyncStateFile Item(string version1, string last1, string version2, string last2)
        {
            var item = new SyncStateFile(Guid.NewGuid());
            item.SyncStates[0].Id = "a";
            item.SyncStates[0].Version = version1;
            item.SyncStates[0].LastSyncVersion = last1;
            item.SyncStates[1].Id = "b";
            item.SyncStates[1].Version = version2;
            item.SyncStates[1].LastSyncVersion = last2;
            return item;
        }

        /// <summary>
        /// The engine as the service drives it: each run a new synchronizer over the local
        /// folder and the stand-in server's project space Room, refreshed and synchronised.
        /// </summary>
        private sealed class Engine : IDisposable
        {
            private readonly StandInServer _StandIn = new StandInServer(@"{ ""Users"": [ { ""LoginName"": ""anna"", ""Password"": ""secret"" } ],
  ""ProjectSpaces"": [ { ""Name"": ""Room"" } ] }");
            private readonly TestFolder _Root = new TestFolder();
            private readonly DataAccessFactory _Factory = new DataAccessFactory();
            private readonly SyncSettings _Settings;

            public Engine()
            {
                // Creates the account and sync databases before anything reads them, connects as
                // anna and takes the seed's only space, Room.
                var data = _Factory.GetProomSyncDataService();
                data.CheckDb();
                _Factory.GetSynchronizerDataService().CheckDb();
                Server = Connection.Create(new ConnectionSettings { Url = _StandIn.Url, Login = "anna", Password = "secret" });
                var room = Server.GetProjectSpaces(out _, null).Single();
                RoomItem = room.ItemId;
                // The password is stored encrypted, as the configurator stores it, because
                // SyncSettings.Load decrypts it; Single requires this to be the one enabled
                // account.
                var account = new AccessInfo { Uri = _StandIn.Url, UserName = "anna", Password = Crypting.Encrypt("secret"), Locale = "en", Name = "A" };
                data.InsertOrUpdateAccessInfo(account, new[] { new ProjectSpace { Id = room.Id, Name = "Room", MappedName = "Room", Synchronize = true, Found = true } });
                using (var tracer = Log.GetMethodTracer())
                    _Settings = SyncSettings.Load(data, tracer, _Factory.GetRegistryHandler()).Single();
            }

            public Connection Server { get; }

            public Guid RoomItem { get; }

            public Action<FileProgressEventArgs> Progress { get; set; }

            /// <summary>
            /// Local paths lie under the root, then the account Name A, then the mapped name Room;
            /// for example Local("N", "f.txt") is root/A/Room/N/f.txt.
            /// </summary>
            public string Local(params string[] names) => Path.Combine(new[] { _Root.Path, "A", "Room" }.Concat(names).ToArray());

            /// <summary>
            /// Uploads three zero bytes into Room and gives the new item's id.
            /// </summary>
            public Guid Upload(string name) => Server.Upload(RoomItem, name, null, new MemoryStream(new byte[3]), 3, null, null).ItemId;

            /// <summary>
            /// The sync record of an item, found by the server id in Id2.
            /// </summary>
            public SyncInformation Row(Guid serverId) => _Factory.GetSynchronizerDataService().GetSyncInformations(_Settings.AccessInfoId).Single(r => r.Id2 == serverId.ToString());

            public void Run()
            {
                // A new Synchronizer is built for each run, so only what the databases hold
                // carries over between runs.
                var synchronizer = new Synchronizer(_Settings, null, _Factory.GetProomSyncDataService(), _Factory);
                ((ISynchronizerEvents)synchronizer).Progress += (s, e) => Progress?.Invoke(e);
                synchronizer.LoadProviders(_Settings);
                using (synchronizer.Providers)
                {
                    foreach (var provider in synchronizer.Providers)
                        provider.Init();
                    // Refreshes the providers and synchronises, and repeats while Synchronize asks
                    // for another pass and a refresh still succeeds, so one Run may take several
                    // passes.
                    var again = true;
                    while (again && synchronizer.RefreshAllProvider(false))
                        synchronizer.Synchronize(out again);
                }
            }

            public void Dispose()
            {
                // The connection is closed before its server, then the folder is removed.
                Server.Dispose();
                _StandIn.Dispose();
                _Root.Dispose();
            }
        }

        [Fact]
        public void AFileMovedOnTheServerIntoANewFolderIsMovedLocallyInOneRun()
        {
            using (var engine = new Engine())
            {
                var file = engine.Upload("f.txt");
                engine.Run();
                Assert.True(File.Exists(engine.Local("f.txt")));

                // The folder N is created and the file moved into it between two runs, so one run
                // must create the folder locally and move the file there.
                engine.Server.Move(file, engine.Server.CreateFolder(engine.RoomItem, "N").ItemId, "f.txt");
                engine.Run();
                Assert.True(File.Exists(engine.Local("N", "f.txt")));
                Assert.False(File.Exists(engine.Local("f.txt")));
            }
        }

        [Fact]
        public void ALocalEditStaysPendingWhenTheServersRenameCannotBeMadeLocally()
        {
            using (var engine = new Engine())
            {
                var file = engine.Upload("f.txt");
                engine.Run();

                // The server renames the file to the name of a new local file; the local copy is edited.
                engine.Server.Move(file, engine.RoomItem, "g.txt");
                File.WriteAllText(engine.Local("f.txt"), "edited");
                File.WriteAllText(engine.Local("g.txt"), "other");
                engine.Run();
                var row = engine.Row(file);
                // The local edit is not recorded as synchronised: Version1 still differs from
                // LastSyncVersion1, so the local side still counts as changed.
                Assert.NotEqual(row.LastSyncVersion1, row.Version1);
            }
        }

        [Fact]
        public void AFileIsStoredAsInProgressWhileItIsTransferred()
        {
            using (var engine = new Engine())
            {
                var file = engine.Upload("f.txt");
                var states = new List<int>();
                // Each progress event reads the file's record while the transfer runs. Every read
                // must give the value of SyncState.Canceled, and at least one event must occur.
                engine.Progress = e => states.Add(engine.Row(file).SyncState);
                engine.Run();
                Assert.Equal(new[] { (int)SyncState.Canceled }, states.Distinct());
            }
        }

        [Fact]
        public void NeedToSynchronizeGivesTheSideThatChanged()
        {
            // Worked cases: both sides equal to their last sync give None; side 1 at 2 after 1
            // gives Provider1ToProvider2; side 2 at 3 after 2 gives Provider2ToProvider1; both
            // changed give Conflict.
            Assert.Equal(SynchronizeDirection.None, Item("1", "1", "2", "2").NeedToSynchronize());
            Assert.Equal(SynchronizeDirection.Provider1ToProvider2, Item("2", "1", "2", "2").NeedToSynchronize());
            Assert.Equal(SynchronizeDirection.Provider2ToProvider1, Item("1", "1", "3", "2").NeedToSynchronize());
            Assert.Equal(SynchronizeDirection.Conflict, Item("2", "1", "3", "2").NeedToSynchronize());
        }

        [Fact]
        public void SaveDeletedMarksExactlyTheRecordsNotReported()
        {
            using (new TestFolder())
            {
                var service = new DataAccessFactory().GetSynchronizerDataService();
                service.CheckDb();
                var account = Guid.NewGuid();
                foreach (var id in new[] { "seen", "gone", "gone-too", "local-only" })
                {
                    var item = Item("1", "1", "1", "1");
                    item.AccessInfoId = account;
                    item.SyncStates[0].Id = id;
                    // The record local-only gets an empty second id; after SaveDeleted its row is
                    // gone instead of being marked.
                    item.SyncStates[1].Id = id == "local-only" ? "" : "r-" + id;
                    item.Save(service);
                }

                var cache = new SyncStateFilesCache(account, service);
                // Looking up seen twice succeeds both times, and an id with no record gives null.
                Assert.NotNull(cache.FindIdAndRemove(0, "seen"));
                Assert.NotNull(cache.FindIdAndRemove(0, "seen"));
                Assert.Null(cache.FindIdAndRemove(0, "new"));
                var reported = new System.Collections.Generic.List<string>();
                // For side 0, each record whose id was not looked up is reported to the callback.
                // The asserts below show its Version1 set to C_DELETED while Version2 stays at 1.
                cache.SaveDeleted(0, account, out _, f => reported.Add(f.SyncStates[0].Id));

                Assert.Equal(new[] { "gone", "gone-too", "local-only" }, reported.OrderBy(x => x));
                var rows = service.GetSyncInformations(account).ToDictionary(r => r.Id1);
                Assert.Equal("1", rows["seen"].Version1);
                Assert.Equal(Synchronizer.C_DELETED, rows["gone"].Version1);
                Assert.Equal(Synchronizer.C_DELETED, rows["gone-too"].Version1);
                Assert.Equal("1", rows["gone"].Version2);
                Assert.False(rows.ContainsKey("local-only"));
            }
        }

        [Fact]
        public void StartOperationsRemoveOldStepsAlsoBesideAnUpgradedItemWithoutLastStep()
        {
            using (var root = new TestFolder())
            {
                var service = new DataAccessFactory().GetSynchronizerDataService();
                service.CheckDb();
                // A record exists, so clearing u_lastoperationstep below has a row to act on.
                Item("1", "", "1", "").Save(service);
                var operation = Guid.NewGuid();
                service.InsertOperation(operation);
                service.InsertOperationStep(new OperationStep { Id = Guid.NewGuid(), IdOperation = operation, Name = "old", State = "OK", MsgId = "CreateFile" });
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(root.Path, "databases", "Synchronizer.db")))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    // An old step, and an item as the version 2 upgrade leaves the rows it finds.
                    command.CommandText = "update operationstep set d_starttime = '2000-01-01 00:00:00'; update syncinformation set u_lastoperationstep = null";
                    command.ExecuteNonQuery();
                    // DoStartOperations must drop the step dated 2000 even though no record names
                    // it as its last step; SQLite returns the count as a 64-bit integer, hence 0L.
                    service.DoStartOperations();
                    command.CommandText = "select count(*) from operationstep";
                    Assert.Equal(0L, command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void CreateMessageStringBuildsTheResourceKey()
        {
            // The direction picks the prefix: Provider1ToProvider2 gives PROOM, while the other
            // direction and None give LOCAL. The step gives the key word. A state adds text after
            // a second dash, OK for OK/None, and an empty state adds nothing. A step with no
            // resource gives a CHECK text built from the prefix and step name.
            Assert.Equal("PROOM - criar - OK", Synchronizer.CreateMessageString("CreateFile", "f", SynchronizeDirection.Provider1ToProvider2, "OK/None", "", "", "", "", ""));
            Assert.Equal("LOCAL - criar", Synchronizer.CreateMessageString("CreateFile", "f", SynchronizeDirection.Provider2ToProvider1, "", "", "", "", "", ""));
            Assert.StartsWith("LOCAL - criar - ", Synchronizer.CreateMessageString("CreateFile", "f", SynchronizeDirection.Provider2ToProvider1, "Failed/FileBusy", "", "", "", "", ""));
            Assert.Equal("CHECK resource for ID'LOCALNoSuchStep'", Synchronizer.CreateMessageString("NoSuchStep", "f", SynchronizeDirection.None, "", "", "", "", "", ""));
        }

        [Fact]
        public void SyncSettingsLoadGivesTheEnabledAccountsWithDecryptedPasswords()
        {
            using (new TestFolder())
            {
                var factory = new DataAccessFactory();
                var service = factory.GetProomSyncDataService();
                service.CheckDb();
                var space = new ProjectSpace { Id = Guid.NewGuid(), Name = "Room", MappedName = "Room", Synchronize = true, Found = true };
                // The Uri u and the encrypted passwords are enough here, since nothing contacts a
                // server.
                var enabled = new AccessInfo { Uri = "u", UserName = "anna", Password = Crypting.Encrypt("secret"), Locale = "en", Name = "A" };
                service.InsertOrUpdateAccessInfo(enabled, new[] { space });
                var disabled = new AccessInfo { Uri = "u", UserName = "bert", Password = Crypting.Encrypt("other"), Locale = "en", Name = "B" };
                service.InsertOrUpdateAccessInfo(disabled, new ProjectSpace[0]);
                // The second account is turned off after it is stored, so only anna's is loaded.
                service.UpdateAccessInfoIsEnabled(disabled.Id, false);

                using (var tracer = Log.GetMethodTracer())
                {
                    var settings = SyncSettings.Load(service, tracer, factory.GetRegistryHandler()).Single();
                    Assert.Equal(enabled.Id, settings.AccessInfoId);
                    Assert.Equal("secret", settings.Password);
                    Assert.Equal(space.Id, settings.ProjectSpaces.Single().Id);

                    service.UpdateAccessInfoIsEnabled(enabled.Id, false);
                    // With no enabled account left, the out overload sets its result to null.
                    SyncSettings.Load(service, tracer, factory.GetRegistryHandler(), out var none);
                    Assert.Null(none);
                }
            }
        }
    }
}
