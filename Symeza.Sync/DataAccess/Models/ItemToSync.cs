/*
 * Row returned by GetItemsToSync: a file or folder of an account with its file id, parent, name,
 * size and sync state.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class ItemToSync
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid AccessInfoId { get; set; }

		public string FileId { get; set; }

		public string IdParent { get; set; }

		public string Name { get; set; }

		public long Size { get; set; }

		public bool IsFolder { get; set; }

		public int SyncState { get; set; }

		#endregion
	}
}
