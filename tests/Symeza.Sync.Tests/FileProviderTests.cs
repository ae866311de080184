/*
 * Exercises the local file provider against a throwaway folder. Local builds settings whose root
 * is a temp folder, creates the provider, initialises it and attaches a Recorder, so every
 * notification lands in a list. Refresh asks for one scan, submits each reported id back as the
 * engine would, and returns the entries keyed by name. Tests change the disk directly or through
 * FileOperation, then check ids, parents, versions and change kinds across refreshes and across a
 * restart made by calling Start again on the same settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.IO;
using Xunit;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// The local provider on a temp root folder, built as ProviderFactory builds it, with a recorder
    /// in the engine's place.
    /// </summary>
    public class FileProviderTests
    {
        /// <summary>
        /// Owns the temp root, the settings and the recorder for one test; Dispose disposes the
        /// provider before it deletes the folder the provider works on.
        /// </summary>
        sealed class Local : IDisposable
        {
            readonly TestFolder _Root = new TestFolder();
            readonly SyncSettings _Settings;
            readonly Recorder _Recorder = new Recorder();

            public Local()
            {
                // The settings name the temp folder as local root and "Account" as the account,
                // which is why Path puts that folder in front of every name; the password is
                // passed in encrypted form and the project-space list is empty.
                _Settings = new SyncSettings(Guid.NewGuid(), "http://127.0.0.1:1/p", "u", Proom.Crypting.Encrypt("x"), null, _Root.Path, "en", "Account", new List<ProjectSpace>());
                // The constructor starts a provider at once, so Provider is set as soon as a Local
                // exists.
                Start();
            }

            public IDataProvider Provider { get; private set; }

            /// <summary>
            /// The account's folder.
            /// </summary>
            public string Path(params string[] names) => System.IO.Path.Combine(new[] { _Root.Path, "Account" }.Concat(names).ToArray());

            /// <summary>
            /// A new provider on the same folder and index, as after a restart of the service.
            /// </summary>
            public void Start()
            {
                // On a restart the old provider is disposed first, so the old and new providers
                // are not both open on the folder.
                Provider?.Dispose();
                Provider = new FileProvider("Provider1", _Settings, new DataAccessFactory());
                // Init runs before the recorder is attached; the same Recorder serves every
                // provider of this Local, so a Refresh after Start still collects what the new
                // provider reports.
                Provider.Init();
                Provider.SetSynchronizerInterface(_Recorder);
            }

            /// <summary>
            /// What one refresh reports, by name; the engine then takes the changes.
            /// </summary>
            public Dictionary<string, INotifyData> Refresh()
            {
                // The list is cleared first, so the result holds only this refresh's reports and
                // none from an earlier refresh or an earlier provider.
                _Recorder.Items.Clear();
                // The delegate handed in always returns false; a refresh that is not Successful
                // fails the test here.
                Assert.True(Provider.RefreshState(() => false).Successful);
                // Each reported id is submitted, as the engine does once it has taken a change,
                // before the next refresh compares against it.
                foreach (var item in _Recorder.Items)
                    Provider.SubmitChanges(item.Id);
                // ToDictionary throws on a repeated name, so each test keeps file and folder names
                // unique across the whole tree.
                return _Recorder.Items.ToDictionary(item => item.Name);
            }

            /// <summary>
            /// Passes one engine-side operation to the provider. Content, if any, is served as
            /// UTF-8 from a new MemoryStream each time Open is called, and null content gives an
            /// empty file. The creation time and source id are fixed values.
            /// </summary>
            public IFileOperationResult Apply(ChangeType action, string id, string idParent, string name, FileSystemType type = FileSystemType.File, string content = null)
            {
                return Provider.FileOperation(new FileOperationData
                {
                    Action = action,
                    Id = id,
                    IdParent = idParent,
                    Name = name,
                    Type = type,
                    CreationTimeUtc = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                    SourceId = "source",
                    Open = sourceId => new FileOpenResult { Stream = new MemoryStream(Encoding.UTF8.GetBytes(content ?? string.Empty)) },
                });
            }

            public void Dispose()
            {
                Provider.Dispose();
                _Root.Dispose();
            }
        }

        [Fact]
        public void RefreshReportsNewChangedRenamedAndDeletedEntriesWithStableIds()
        {
            using (var local = new Local())
            {
                Directory.CreateDirectory(local.Path("Space", "Sub"));
                File.WriteAllText(local.Path("Space", "a.txt"), "a");
                File.WriteAllText(local.Path("Space", "Sub", "b.txt"), "b");
                File.WriteAllText(local.Path("Space", "empty.txt"), "");
                // A file directly in the account folder is not inside a project space, so the
                // first refresh must leave it out.
                File.WriteAllText(local.Path("not-a-space.txt"), "x");

                var first = local.Refresh();
                // Five entries: the space, its subfolder and three files. The stray file is not
                // among them.
                Assert.Equal(new[] { "Space", "Sub", "a.txt", "b.txt", "empty.txt" }, first.Keys.OrderBy(name => name, StringComparer.Ordinal));
                Assert.All(first.Values, item => Assert.Equal(ChangeType.Create, item.Change));
                // Every entry gets its own id.
                Assert.Equal(5, first.Values.Select(item => item.Id).Distinct().Count());
                // A project space hangs under the fixed parent id ROOTID. Anything deeper points
                // at the id of the folder that holds it.
                Assert.Equal("ROOTID", first["Space"].IdParent);
                Assert.Equal(first["Space"].Id, first["a.txt"].IdParent);
                Assert.Equal(first["Sub"].Id, first["b.txt"].IdParent);

                // One change of each kind: a file's content grows, a folder is renamed, a file
                // moves up a level under a new name, and an empty file is deleted.
                File.AppendAllText(local.Path("Space", "a.txt"), "changed");
                Directory.Move(local.Path("Space", "Sub"), local.Path("Space", "Renamed"));
                File.Move(local.Path("Space", "Renamed", "b.txt"), local.Path("Space", "b-moved.txt"));
                File.Delete(local.Path("Space", "empty.txt"));

                var second = local.Refresh();
                // The deleted file is not among the names, and the unchanged space is still
                // reported, with None.
                Assert.Equal(new[] { "Renamed", "Space", "a.txt", "b-moved.txt" }, second.Keys.OrderBy(name => name, StringComparer.Ordinal));
                Assert.Equal(ChangeType.None, second["Space"].Change);
                // An unchanged entry keeps its version.
                Assert.Equal(first["Space"].Version, second["Space"].Version);
                Assert.Equal(ChangeType.Content, second["a.txt"].Change);
                Assert.Equal(ChangeType.Rename, second["Renamed"].Change);
                // A rename or a move keeps the id, so the entry can be matched with its earlier
                // state.
                Assert.Equal(first["Sub"].Id, second["Renamed"].Id);
                Assert.Equal(ChangeType.Rename, second["b-moved.txt"].Change);
                Assert.Equal(first["b.txt"].Id, second["b-moved.txt"].Id);
                // b-moved.txt now sits directly in Space, so its parent is the space's id.
                Assert.Equal(first["Space"].Id, second["b-moved.txt"].IdParent);
                // Each changed entry has a new version, found by looking up its unchanged id in
                // the first report.
                foreach (var name in new[] { "a.txt", "Renamed", "b-moved.txt" })
                    Assert.NotEqual(first.Values.Single(item => item.Id == second[name].Id).Version, second[name].Version);

                // The index outlives the provider: after a restart nothing counts as changed.
                local.Start();
                // A new provider on the same settings reports the same entries with no change.
                var third = local.Refresh();
                Assert.All(third.Values, item => Assert.Equal(ChangeType.None, item.Change));
                // Joining id and version and sorting compares the two reports pair by pair without
                // depending on the order of the entries.
                Assert.Equal(second.Values.Select(item => item.Id + item.Version).OrderBy(v => v), third.Values.Select(item => item.Id + item.Version).OrderBy(v => v));
            }
        }

        [Fact]
        public void FileOperationCreatesModifiesMovesAndDeletesWithoutEcho()
        {
            using (var local = new Local())
            {
                Directory.CreateDirectory(local.Path("Space"));
                // The space made on disk is scanned first, so it has an id for the later move into
                // it.
                var spaceId = local.Refresh()["Space"].Id;

                // An empty id asks the provider for a new entry; the id it assigns comes back as
                // NewId and is the parent of the next create.
                var space = local.Apply(ChangeType.Create, string.Empty, "ROOTID", "Remote", FileSystemType.Directory);
                var folder = local.Apply(ChangeType.Create, string.Empty, space.NewId, "Sub", FileSystemType.Directory);
                Assert.Equal(Result.OK, space.State);
                Assert.Equal(Result.OK, folder.State);
                Assert.True(Directory.Exists(local.Path("Remote", "Sub")));
                var file = local.Apply(ChangeType.Create, string.Empty, folder.NewId, "f.txt", content: "hello");
                Assert.Equal(Result.OK, file.State);
                Assert.Equal("hello", File.ReadAllText(local.Path("Remote", "Sub", "f.txt")));
                var id = file.NewId;
                // Right after the write, GetInformation and the next refresh must agree on the new
                // file.
                AssertReportedAsWritten(local, id, "f.txt");

                // A content change keeps the id.
                var modified = local.Apply(ChangeType.Content, id, folder.NewId, "f.txt", content: "hello again");
                Assert.Equal(Result.OK, modified.State);
                Assert.Equal(id, modified.NewId);
                Assert.Equal("hello again", File.ReadAllText(local.Path("Remote", "Sub", "f.txt")));
                AssertReportedAsWritten(local, id, "f.txt");

                // Rename with another parent moves the file from Remote/Sub into the scanned Space
                // folder and renames it in one step.
                var moved = local.Apply(ChangeType.Rename, id, spaceId, "g.txt");
                Assert.Equal(Result.OK, moved.State);
                Assert.False(File.Exists(local.Path("Remote", "Sub", "f.txt")));
                Assert.Equal("hello again", File.ReadAllText(local.Path("Space", "g.txt")));
                Assert.Equal(spaceId, AssertReportedAsWritten(local, id, "g.txt").IdParent);

                // The file goes first, then the folder Sub, which the move has emptied.
                Assert.Equal(Result.OK, local.Apply(ChangeType.Delete, id, spaceId, "g.txt").State);
                Assert.Equal(Result.OK, local.Apply(ChangeType.Delete, folder.NewId, space.NewId, "Sub", FileSystemType.Directory).State);
                Assert.False(File.Exists(local.Path("Space", "g.txt")));
                Assert.False(Directory.Exists(local.Path("Remote", "Sub")));
                // Once deleted, the id is unknown to the provider.
                Assert.Null(local.Provider.GetInformation(id));
                // Only the two spaces remain: Sub and g.txt are gone, and Remote and Space stay.
                Assert.Equal(new[] { "Remote", "Space" }, local.Refresh().Keys.OrderBy(name => name, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// The engine stores GetInformation's version after a write; the next refresh must report
        /// that version and no local change, else the write goes back to the server.
        /// </summary>
        static INotifyData AssertReportedAsWritten(Local local, string id, string name)
        {
            // The information is read before the refresh, in the order the engine reads it after a
            // write.
            var information = local.Provider.GetInformation(id);
            Assert.Equal(name, information.Name);
            var reported = local.Refresh()[name];
            Assert.Equal(id, reported.Id);
            Assert.Equal(information.Version, reported.Version);
            // Seed is masked out, so a report whose only flag is Seed still counts as no change.
            Assert.Equal(ChangeType.None, reported.Change & ~ChangeType.Seed);
            return reported;
        }

        /// <summary>
        /// Asks for a refresh like the service, after a file change made while it handles the
        /// first one.
        /// </summary>
        sealed class Trigger : ISynchronizerTrigger
        {
            /// <summary>
            /// Path of the file that the first ForceRefresh call writes.
            /// </summary>
            public string ChangeDuringFirst;
            public int Count;

            public void ForceRefresh(IDataProvider provider)
            {
                // Interlocked keeps Count right if requests come from more than one thread. Only
                // the first call writes the file and then holds the call for a second, so the
                // change lands while that request is still being handled.
                if (Interlocked.Increment(ref Count) == 1)
                {
                    File.WriteAllText(ChangeDuringFirst, "during");
                    Thread.Sleep(1000);
                }
            }
        }

        [Fact]
        public void ChangeWhileTheServiceHandlesTheLastOneAsksForAnotherRefresh()
        {
            using (var local = new Local())
            {
                Directory.CreateDirectory(local.Path("Space"));
                var trigger = new Trigger { ChangeDuringFirst = local.Path("Space", "b.txt") };
                // With the trigger as the provider's callback, each refresh request the provider
                // makes increments Count.
                local.Provider.SetCallbackToConfigurator(trigger);
                // Writing a.txt causes the first request; writing b.txt during it must cause a
                // second request within ten seconds.
                File.WriteAllText(local.Path("Space", "a.txt"), "a");
                MonoProgram.Wait(() => trigger.Count >= 2, 10, () => "no refresh asked for after the change during the first");
            }
        }

        [Fact]
        public void FileInUseOrRefusedNameGivesTheErrorResultTheEngineExpects()
        {
            using (var local = new Local())
            {
                Directory.CreateDirectory(local.Path("Space"));
                File.WriteAllText(local.Path("Space", "busy.txt"), "old");
                var entries = local.Refresh();

                // FileShare.None holds the file exclusively, so the provider cannot open it to
                // write.
                using (new FileStream(local.Path("Space", "busy.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    var busy = local.Apply(ChangeType.Content, entries["busy.txt"].Id, entries["Space"].Id, "busy.txt", content: "new");
                    // A locked file gives Retry with FileBusy.
                    Assert.Equal(Result.Retry, busy.State);
                    Assert.Equal(ResultError.FileBusy, busy.AdvancedState);
                }
                // The failed write left the old content in place.
                Assert.Equal("old", File.ReadAllText(local.Path("Space", "busy.txt")));

                // A name with a slash and a name of 300 characters must both be refused with
                // Failed.
                foreach (var name in new[] { "a/b", new string('x', 300) })
                {
                    var refused = local.Apply(ChangeType.Create, string.Empty, entries["Space"].Id, name, content: "x");
                    Assert.Equal(Result.Failed, refused.State);
                }
                // Neither refused create left anything behind, so busy.txt is the only entry in
                // Space.
                Assert.Equal(new[] { "busy.txt" }, Directory.GetFileSystemEntries(local.Path("Space")).Select(Path.GetFileName));
            }
        }
    }
}
