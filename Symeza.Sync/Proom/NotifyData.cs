/*
 * Copies one FileSyncInformation into a snapshot exposed through INotifyData. The constructor
 * turns the item, parent and version ids into strings and keeps the change type, name, folder flag
 * and byte count. The interface members are implemented explicitly, so callers reach them only
 * through an INotifyData reference.
 */
using Symeza.Proom.ClientApi.Sync;
using System;

namespace Symeza.Sync.Proom
{
	class NotifyData : INotifyData
	{
		private string _Id;
		private string _IdParent;
		private string _Version;
		private ChangeType _ChangeType;
		private string _Name;
		private bool _IsFolder;
		private long _Size;

		internal NotifyData(FileSyncInformation fsi)
		{
			this._Id = fsi.ItemId.ToString();
			this._IdParent = fsi.ParentId.ToString();
			this._Version = fsi.Version.ToString();
			this._ChangeType = fsi.ChangeType;
			this._Name = fsi.Name;
			this._IsFolder = fsi.IsFolder;
			this._Size = fsi.Bytes;
		}

		string INotifyData.Name
		{
			get { return _Name; }
		}

		bool INotifyData.IsFolder
		{
			get { return _IsFolder; }
		}

		string INotifyData.Id
		{
			get { return _Id; }
		}

		string INotifyData.IdParent
		{
			get { return _IdParent; }
		}

		string INotifyData.Version
		{
			get { return _Version; }
		}

		ChangeType INotifyData.Change
		{
			get { return _ChangeType; }
		}

		public override string ToString()
		{
			return String.Format("{0}/{1}/{2}/{3}/{4}/{5}", _Name, _Id, _IdParent, _IdParent, _Version, _ChangeType);
		}

		/// <summary>
		/// Unlike the interface members, this is public, so it can be read on a NotifyData
		/// directly.
		/// </summary>
		public long Size
		{
			get
			{
				return _Size;
			}
		}
	}
}
