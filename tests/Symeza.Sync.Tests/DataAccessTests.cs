/*
 * Checks three things: a fresh TestFolder becomes the root folder that the registry handler
 * reports, CheckDb creates the three SQLite databases under its databases folder, and an account
 * with its project spaces survives a store and read.
 */
using System;
using System.IO;
using System.Linq;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void CheckDbCreatesTheDatabasesAndAnAccountRoundTrips()
        {
            using (var root = new TestFolder())
            {
                var factory = new DataAccessFactory();
                Assert.Equal(root.Path, factory.GetRegistryHandler().GetRootFolder());
                var proom = factory.GetProomSyncDataService();
                // The first CheckDb on each database gives a nonzero count (4, 6 and 3 for the
                // three services); a second call on the same database gives 0.
                Assert.Equal(4, proom.CheckDb());
                Assert.Equal(6, factory.GetSynchronizerDataService().CheckDb());
                Assert.Equal(3, factory.GetFileSyncDataService("Provider1").CheckDb());
                Assert.Equal(0, proom.CheckDb());
                foreach (var db in new[] { "proomsync.db", "Synchronizer.db", "FileSyncProvider1.db" })
                    Assert.True(File.Exists(Path.Combine(root.Path, "databases", db)), db);

                // No Id is set here; InsertOrUpdateAccessInfo fills it in, and a new account reads
                // back as enabled.
                var account = new AccessInfo { Uri = "http://127.0.0.1:1/p", UserName = "u", Password = "x", Locale = "en", Name = "A", MaxFileSize = 5 };
                var spaceId = Guid.NewGuid();
                proom.InsertOrUpdateAccessInfo(account, new[]
                {
                    new ProjectSpace { Id = spaceId, Name = "Room", MappedName = "Room", Synchronize = true, Found = true },
                    new ProjectSpace { Id = Guid.NewGuid(), Name = "Other", MappedName = "Other" },
                });
                Assert.NotEqual(Guid.Empty, account.Id);

                var stored = proom.GetAccessInfos().Single();
                Assert.Equal(account.Id, stored.Id);
                Assert.Equal("u", stored.UserName);
                Assert.Equal(5, stored.MaxFileSize);
                Assert.True(stored.IsEnabled);
                var spaces = proom.GetProjectSpaces(account.Id);
                // Both spaces are stored, chosen or not; only the one marked Synchronize reads
                // back as chosen.
                Assert.Equal(2, spaces.Count);
                Assert.True(spaces.Single(s => s.Id == spaceId).Synchronize);

                // The sync engine names a space by its id's text when it gives it a local folder name.
                proom.UpdateProjectSpaceMappedName(spaceId.ToString(), "Room (1)");
                Assert.Equal("Room (1)", proom.GetProjectSpaces(account.Id).Single(s => s.Id == spaceId).MappedName);
            }
        }
    }
}
