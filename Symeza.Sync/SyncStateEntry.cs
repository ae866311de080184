/*
 * Holds one side's view of a synced item, and compares its current Version with the version last
 * synchronized to tell whether that side has pending work.
 */
using Symeza.Sync.DataAccess.Interfaces;
using System;

namespace Symeza.Sync {
	public class SyncStateEntry : ISyncStateEntry {
		private IFileMetadata _MetaData;

		public string Name { get; set; }
		public string Id { get; set; }
		public string IdParent { get; set; }
		public string Version { get; set; }
		public ChangeType FileState { get; set; }
		public SyncState SyncState { get; set; }
		public string LastSyncVersion { get; set; }

		public SyncStateEntry() {
			Version = LastSyncVersion = IdParent = Id = Name = string.Empty;
		}

		public override string ToString() {
			return string.Format("{0}/{1}/{2}", Id, Version, IdParent);
		}

		public IFileMetadata GetFileInformation(IDataProvider provider) {
			// The metadata is fetched once and cached, so later calls ignore the provider passed
			// in.
			if (_MetaData == null) {
				_MetaData = provider.GetInformation(Id);
			}
			return _MetaData;
		}

		public void ResetState() {
			// After this, NeedToSynchronize returns false until Version changes again.
			LastSyncVersion = Version;
		}

		public bool NeedToSynchronize() {
			return Version != LastSyncVersion;
		}

		public long Size { get; set; }
	}
}
