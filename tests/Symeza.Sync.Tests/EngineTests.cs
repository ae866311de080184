using System;
using System.Linq;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Crypting = Symeza.Sync.Proom.Crypting;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class EngineTests
    {
        private static readonly PTracer Log = PTrace.getTracer("Symeza.Sync.Tests", typeof(EngineTests));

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

        [Fact]
        public void NeedToSynchronizeGivesTheSideThatChanged()
        {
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
                    item.SyncStates[1].Id = id == "local-only" ? "" : "r-" + id;
                    item.Save(service);
                }

                var cache = new SyncStateFilesCache(account, service);
                Assert.NotNull(cache.FindIdAndRemove(0, "seen"));
                Assert.NotNull(cache.FindIdAndRemove(0, "seen"));
                Assert.Null(cache.FindIdAndRemove(0, "new"));
                var reported = new System.Collections.Generic.List<string>();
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
        public void CreateMessageStringBuildsTheResourceKey()
        {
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
                var enabled = new AccessInfo { Uri = "u", UserName = "anna", Password = Crypting.Encrypt("secret"), Locale = "en", Name = "A" };
                service.InsertOrUpdateAccessInfo(enabled, new[] { space });
                var disabled = new AccessInfo { Uri = "u", UserName = "bert", Password = Crypting.Encrypt("other"), Locale = "en", Name = "B" };
                service.InsertOrUpdateAccessInfo(disabled, new ProjectSpace[0]);
                service.UpdateAccessInfoIsEnabled(disabled.Id, false);

                using (var tracer = Log.GetMethodTracer())
                {
                    var settings = SyncSettings.Load(service, tracer, factory.GetRegistryHandler()).Single();
                    Assert.Equal(enabled.Id, settings.AccessInfoId);
                    Assert.Equal("secret", settings.Password);
                    Assert.Equal(space.Id, settings.ProjectSpaces.Single().Id);

                    service.UpdateAccessInfoIsEnabled(enabled.Id, false);
                    SyncSettings.Load(service, tracer, factory.GetRegistryHandler(), out var none);
                    Assert.Null(none);
                }
            }
        }
    }
}
