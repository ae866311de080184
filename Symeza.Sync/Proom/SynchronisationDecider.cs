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
		internal bool Decide(FileSyncInformation lokalItem, FileSyncInformation dbItem)
		{
			if (lokalItem == null)
			{
				throw new ArgumentNullException("lokalItem");
			}
			if (dbItem == null)
			{
				lokalItem.SetState(ChangeType.Create);
				_ChangedItems.Add(lokalItem);
				return true;
			}
			// Captures the state before the checks so line 46 can tell whether any of them changed
			// it.
			ChangeType changeType = lokalItem.ChangeType;
			lokalItem.ExistsInDatabase = true;
			lokalItem.Version = dbItem.Version;
			if (dbItem.FileVersionId != lokalItem.FileVersionId &&
				!dbItem.IsFolder)
			{
				lokalItem.SetState(ChangeType.Content);
			}
			// A new parent or a new name both count as a move; it adds to a content change.
			if (dbItem.ParentId != lokalItem.ParentId)
			{
				lokalItem.SetState(ChangeType.Rename);
			}
			if (dbItem.Name != lokalItem.Name)
			{
				lokalItem.SetState(ChangeType.Rename);
			}
			if (changeType != lokalItem.ChangeType)
			{
				_ChangedItems.Add(lokalItem);
				return true;
			}
			if (lokalItem.CanCreateFile != dbItem.CanCreateFile ||
				lokalItem.CanCreateSubFolder != dbItem.CanCreateSubFolder ||
				lokalItem.CanDelete != dbItem.CanDelete ||
				lokalItem.CanMove != dbItem.CanMove ||
				lokalItem.CanRename != dbItem.CanRename ||
				lokalItem.Bytes != dbItem.Bytes)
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
