using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Symeza.Proom.ClientApi;
using Symeza.Proom.ClientApi.Sync;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Crypting = Symeza.Sync.Proom.Crypting;
using SyncProvider = Symeza.Sync.Proom.SyncProvider;
using Xunit;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// xUnit creates one Server for the whole class but a new test-class instance per test, so the
    /// server's data builds up across tests; Unique names keep items from colliding.
    /// </summary>
    public class SyncProviderTests : IClassFixture<SyncProviderTests.Server>, IDisposable
    {
        /// <summary>
        /// Fixed ids let the seed JSON and the local space mapping refer to the same spaces.
        /// </summary>
        private static readonly Guid Alpha = Guid.Parse("a0000000-0000-0000-0000-000000000001");
        private static readonly Guid Beta = Guid.Parse("b0000000-0000-0000-0000-000000000002");
        private static readonly Guid Gamma = Guid.Parse("c0000000-0000-0000-0000-000000000003");

        public sealed class Server : IDisposable
        {
            /// <summary>
            /// Only Gamma carries "IsLocked": true; both other spaces are plain and unlocked.
            /// </summary>
            public StandInServer StandIn { get; } = new StandInServer(@"{
  ""Users"": [ { ""LoginName"": ""anna"", ""Password"": ""secret"" } ],
  ""ProjectSpaces"": [ { ""Id"": """ + Alpha + @""", ""Name"": ""Alpha"" }, { ""Id"": """ + Beta + @""", ""Name"": ""Beta"" },
    { ""Id"": """ + Gamma + @""", ""Name"": ""Gamma"", ""IsLocked"": true } ] }");

            public void Dispose() => StandIn.Dispose();
        }

        private readonly TestFolder _Root = new TestFolder();
        private readonly Recorder _Recorder = new Recorder();
        private readonly SyncProvider _Provider;
        private readonly Connection _Server;

        /// <summary>An account that synchronises Alpha and Gamma (locked on the server), not Beta.</summary>
        public SyncProviderTests(Server server)
        {
            var data = new DataAccessFactory().GetProomSyncDataService();
            data.CheckDb();
            // The stored account keeps the password encrypted with Crypting.Encrypt, while the
            // direct Connection below logs in with the plain text.
            var account = new AccessInfo { Uri = server.StandIn.Url, UserName = "anna", Password = Crypting.Encrypt("secret"), Locale = "en", Name = "A" };
            // Every space is marked Found, and Synchronize is false only for Beta, so Gamma is
            // selected locally even though the server locks it.
            data.InsertOrUpdateAccessInfo(account, new[] { Alpha, Beta, Gamma }.Select(id =>
                new ProjectSpace { Id = id, Name = id.ToString(), MappedName = id.ToString(), Synchronize = id != Beta, Found = true }).ToList());
            // The spaces are read back from the data service just after the insert, so the
            // settings carry exactly the mapping written above; the sync root is the test's temp
            // folder.
            var settings = new SyncSettings(account.Id, account.Uri, account.UserName, account.Password, null, _Root.Path, "en", "A", data.GetProjectSpaces(account.Id));
            _Provider = new SyncProvider("Provider2", settings, new DataAccessFactory().GetProomSyncDataService());
            _Provider.Init();
            _Provider.SetSynchronizerInterface(_Recorder);
            _Server = Connection.Create(new ConnectionSettings { Url = server.StandIn.Url, Login = "anna", Password = "secret" });
        }

        public void Dispose()
        {
            // The provider is disposed before the connection and the folder; TestFolder.Dispose
            // clears the data-service pools before deleting the directory.
            _Provider.Dispose();
            _Server.Dispose();
            _Root.Dispose();
        }

        [Fact]
        public void RefreshStateNotifiesTheItemsOfASynchronisedSpaceOnly()
        {
            var folder = _Server.CreateFolder(RootItem(Alpha), Unique("F")).ItemId;
            var file = ServerUpload(folder, 1);
            var unselected = ServerUpload(RootItem(Beta), 2);
            var locked = ServerUpload(RootItem(Gamma), 3);

            // The space itself shows up as a folder under the provider's root id, and its items
            // chain down from it: Alpha, then the folder, then the file.
            var items = Refresh();
            Assert.Equal(_Provider.GetRootId(), items[Alpha.ToString()].IdParent);
            Assert.True(items[Alpha.ToString()].IsFolder);
            Assert.Equal(Alpha.ToString(), items[folder.ToString()].IdParent);
            Assert.Equal(folder.ToString(), items[file.ToString()].IdParent);
            Assert.Equal(ChangeType.Create, items[file.ToString()].Change);
            Assert.Equal(1, items[file.ToString()].Size);
            // Beta is not synchronised and Gamma is locked, so neither the spaces nor the files
            // uploaded into them are notified.
            foreach (var id in new[] { Beta, Gamma, unselected, locked })
                Assert.False(items.ContainsKey(id.ToString()), id.ToString());
        }

        [Fact]
        public void AServerChangeIsReportedOnTheNextRefreshAndARemovedItemIsNot()
        {
            var changed = ServerUpload(RootItem(Alpha), 1);
            var removed = ServerUpload(RootItem(Alpha), 1);
            var unchanged = ServerUpload(RootItem(Alpha), 1);
            // This first refresh sets the baseline that the change kinds and versions in the
            // second refresh are measured against.
            var before = Refresh();

            // Passing the existing item id and a null name uploads a new 2-byte content for
            // changed; the Move then renames it, so the next refresh sees both a move and a
            // modification.
            _Server.Upload(RootItem(Alpha), null, changed, new MemoryStream(new byte[2]), 2, null, null);
            _Server.Move(changed, RootItem(Alpha), Unique("renamed"));
            _Server.Delete(removed);
            var after = Refresh();

            Assert.Equal(ChangeType.MoveAndModify, after[changed.ToString()].Change);
            Assert.NotEqual(before[changed.ToString()].Version, after[changed.ToString()].Version);
            Assert.False(after.ContainsKey(removed.ToString()));
            // A deleted item is dropped from the refresh and also from the provider's stored
            // information.
            Assert.Null(_Provider.GetInformation(removed.ToString()));
            Assert.Equal(ChangeType.None, after[unchanged.ToString()].Change);
            Assert.Equal(before[unchanged.ToString()].Version, after[unchanged.ToString()].Version);
        }

        [Fact]
        public void FileOperationUploadsRenamesMovesAndDeletesOnTheServer()
        {
            // An initial refresh lets the provider know the Alpha space before operations name it
            // as parent.
            Refresh();
            // Create with null content builds a directory operation, so this makes a folder.
            var folder = _Provider.FileOperation(Operation(ChangeType.Create, null, Alpha.ToString(), Unique("Docs"), null));
            var created = _Provider.FileOperation(Operation(ChangeType.Create, null, Alpha.ToString(), Unique("a"), new byte[] { 1, 2, 3 }));
            Assert.Equal(Result.OK, created.State);
            // The version that FileOperation returns is the one the provider stores for the new
            // item.
            Assert.Equal(created.NewVersion, _Provider.GetInformation(created.NewId).Version);
            Assert.Equal(new byte[] { 1, 2, 3 }, ServerContent(created.NewId));

            var content = _Provider.FileOperation(Operation(ChangeType.Content, created.NewId, Alpha.ToString(), "a", new byte[] { 4, 5 }));
            Assert.NotEqual(created.NewVersion, content.NewVersion);
            Assert.Equal(new byte[] { 4, 5 }, ServerContent(created.NewId));

            var name = Unique("b");
            // A Rename that also names a different parent moves and renames the item in one
            // operation, as the server checks below confirm.
            var moved = _Provider.FileOperation(Operation(ChangeType.Rename, created.NewId, folder.NewId, name, null));
            var item = _Server.GetSyncItem(Guid.Parse(created.NewId));
            Assert.Equal(Guid.Parse(folder.NewId), item.ParentId);
            Assert.Equal(name, item.Name);
            var refreshed = Refresh()[created.NewId];
            Assert.Equal(moved.NewVersion, refreshed.Version);
            // The provider's own move comes back with the version it already returned and Change
            // None, so it is not reported again as a server change.
            Assert.Equal(ChangeType.None, refreshed.Change);

            Assert.Equal(Result.OK, _Provider.FileOperation(Operation(ChangeType.Delete, created.NewId, folder.NewId, name, null)).State);
            Assert.Null(_Server.GetSyncItem(Guid.Parse(created.NewId)));
            Assert.Null(_Provider.GetInformation(created.NewId));
        }

        [Fact]
        public void ARefusedOperationGivesTheMappedResultError()
        {
            Refresh();
            var name = Unique("twice");
            var file = _Provider.FileOperation(Operation(ChangeType.Create, null, Alpha.ToString(), name, new byte[1]));

            // A second Create with the same name under the same parent is refused and mapped to
            // FileAlreadyExists.
            var again = _Provider.FileOperation(Operation(ChangeType.Create, null, Alpha.ToString(), name, new byte[1]));
            Assert.Equal(Result.Failed, again.State);
            Assert.Equal(ResultError.FileAlreadyExists, again.AdvancedState);

            // Moving an Alpha item under Beta's id crosses spaces and maps to
            // MoveBetweenProjectRoomsNotAllowed.
            var moved = _Provider.FileOperation(Operation(ChangeType.Rename, file.NewId, Beta.ToString(), name, null));
            Assert.Equal(Result.Failed, moved.State);
            Assert.Equal(ResultError.MoveBetweenProjectRoomsNotAllowed, moved.AdvancedState);
        }

        private Dictionary<string, INotifyData> Refresh()
        {
            // Clearing first makes the map hold only this run's notifications; the cancel callback
            // always returns false, and a repeated Id would make ToDictionary throw.
            _Recorder.Items.Clear();
            Assert.True(_Provider.RefreshState(() => false).Successful);
            return _Recorder.Items.ToDictionary(i => i.Id);
        }

        private static FileOperationData Operation(ChangeType action, string id, string parent, string name, byte[] content)
        {
            // Size is the content length or 0, and Type is Directory only for a Create without
            // content; Open builds a new stream over the same bytes each time it is called.
            return new FileOperationData
            {
                Action = action, Id = id, IdParent = parent, Name = name, Size = content?.Length ?? 0,
                Type = action == ChangeType.Create && content == null ? FileSystemType.Directory : FileSystemType.File,
                Open = _ => new FileOpenResult { Stream = new MemoryStream(content) },
            };
        }

        /// <summary>
        /// Single throws unless exactly one server space has the given id; the result is that
        /// space's root item.
        /// </summary>
        private Guid RootItem(Guid space) => _Server.GetProjectSpaces(out _, null).Single(s => s.Id == space).ItemId;

        private Guid ServerUpload(Guid parent, int size)
        {
            // A new unique name with a null item id creates a fresh file of size zero bytes and
            // returns its id.
            return _Server.Upload(parent, Unique("f"), null, new MemoryStream(new byte[size]), size, null, null).ItemId;
        }

        private byte[] ServerContent(string id)
        {
            using (var stream = _Server.Download(Guid.Parse(id)))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// Appends 32 hex digits and ".txt" to the prefix, so even folder names such as
        /// Unique("Docs") end in ".txt".
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N") + ".txt";
    }
}
