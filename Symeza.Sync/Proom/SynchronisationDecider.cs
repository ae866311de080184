using System;
using System.Collections.Generic;

namespace Symeza.Sync.Proom
{
	class SynchronisationDecider
	{
		List<FileSyncInformation> _ChangedItems;
		internal SynchronisationDecider()
		{
			_ChangedItems = new List<FileSyncInformation>();
		}

		/// <summary>
		/// Returns true when anything differs, but only added, changed or moved items are collected
		/// in ChangeItems; a rights-only or size-only difference is reported without being
		/// collected.
		/// </summary>
		internal bool Decide(FileSyncInformation serverItem, FileSyncInformation dbItem)
		{
			if (serverItem == null)
			{
				throw new ArgumentNullException("serverItem");
			}
			if (dbItem == null)
			{
				serverItem.SetState(ChangeType.Create);
				_ChangedItems.Add(serverItem);
				return true;
			}
			// Captures the state before the checks so the comparison after them can tell whether any
			// of them changed it.
			ChangeType changeType = serverItem.ChangeType;
			serverItem.ExistsInDatabase = true;
			serverItem.Version = dbItem.Version;
			if (dbItem.FileVersionId != serverItem.FileVersionId &&
				!dbItem.IsFolder)
			{
				serverItem.SetState(ChangeType.Content);
			}
			// A new parent or a new name both count as a move; it adds to a content change.
			if (dbItem.ParentId != serverItem.ParentId)
			{
				serverItem.SetState(ChangeType.Rename);
			}
			if (dbItem.Name != serverItem.Name)
			{
				serverItem.SetState(ChangeType.Rename);
			}
			if (changeType != serverItem.ChangeType)
			{
				_ChangedItems.Add(serverItem);
				return true;
			}
			if (serverItem.CanCreateFile != dbItem.CanCreateFile ||
				serverItem.CanCreateSubFolder != dbItem.CanCreateSubFolder ||
				serverItem.CanDelete != dbItem.CanDelete ||
				serverItem.CanMove != dbItem.CanMove ||
				serverItem.CanRename != dbItem.CanRename ||
				serverItem.Bytes != dbItem.Bytes)
			{
				return true;
			}
			return false;
		}

		internal IList<FileSyncInformation> ChangeItems
		{
			get { return _ChangedItems; }
		}
	}
}
