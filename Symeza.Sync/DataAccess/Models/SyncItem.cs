/*
 * One file or folder entry of an account with parent, name, length, create and modify times,
 * permission flags, an integer ChangeState, two version fields and a RestApiError code.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class SyncItem
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid ParentId { get; set; }

		public bool IsFolder { get; set; }

		public string Name { get; set; }

		public long Length { get; set; }

		public DateTime CreateOn { get; set; }

		public DateTime ModifiedOn { get; set; }

		public bool CanDelete { get; set; }

		public bool CanRename { get; set; }

		public bool IsReadonly { get; set; }

		public bool CanCreateFile { get; set; }

		public bool CanMove { get; set; }

		public bool CanCreateFolder { get; set; }

		/// <summary>
		/// UpdateSyncItemChangeState writes this value on its own.
		/// </summary>
		public int ChangeState { get; set; }

		public Guid ProomVersion { get; set; }

		public int Version { get; set; }

		public bool StateIsUnknown { get; set; }

		public int RestApiError { get; set; }

		public Guid AccessInfoId { get; set; }

		#endregion
	}
}
