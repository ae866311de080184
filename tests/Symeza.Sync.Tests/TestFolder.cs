/*
 * Gives each test a fresh temp directory and, by default, sets it as the sync root through
 * RegistryHandler. Dispose clears the data-service pools, then deletes the directory and ignores
 * IOException. The assembly attribute runs all tests of this assembly one at a time, since they
 * share the root setting and local data.
 */
using System;
using System.IO;
using Symeza.Sync.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// A fresh temp folder, set as the sync root in the (private, HOME-based) registry.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Path { get; }

        public TestFolder(bool setAsRoot = true)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "symeza-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            if (setAsRoot)
                new RegistryHandler().SetRootFolder(Path);
        }

        public void Dispose()
        {
            new DataAccessFactory().GetProomSyncDataService().ClearAllPools();
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
