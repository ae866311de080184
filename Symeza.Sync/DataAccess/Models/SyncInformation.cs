/*
 * Pairs one item on side 1 with one on side 2 for an account; each side has id, parent id, name,
 * version, file state, last synced version and an optional size. Shared fields hold the last
 * synced name and parent, the folder flag, the sync state, SyncStateOrg and an optional
 * LastOperationStep id.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class SyncInformation
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid AccessInfoId { get; set; }

		public string Id1 { get; set; }

		public string IdParent1 { get; set; }

		public string Name1 { get; set; }

		public string Version1 { get; set; }

		public int FileState1 { get; set; }

		public string LastSyncVersion1 { get; set; }

		public string Id2 { get; set; }

		public string IdParent2 { get; set; }

		public string Name2 { get; set; }

		public string Version2 { get; set; }

		public int FileState2 { get; set; }

		public string LastSyncVersion2 { get; set; }

		public Guid LastSyncParentId { get; set; }

		public bool IsFolder { get; set; }

		public string LastSyncName { get; set; }

		public int SyncState { get; set; }

		public long? FileSize1 { get; set; }

		public long? FileSize2 { get; set; }

		public Guid? LastOperationStep { get; set; }

		public int? SyncStateOrg { get; set; }

		#endregion
	}
}
