/*
 * One file or folder entry of an account, with parent id, version, hash, size, path and an integer
 * state; the two dates are held as strings.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class FileSyncItem
	{
		#region Properties

		public Guid AccessInfoId { get; set; }

		/// <summary>
		/// Id and IdParent are strings, unlike the Guid ids elsewhere.
		/// </summary>
		public string Id { get; set; }

		public string IdParent { get; set; }

		public string Name { get; set; }

		public bool IsFolder { get; set; }

		public string Version { get; set; }

		public string LastChangeUtc { get; set; }

		public string CreationDateUtc { get; set; }

		public int State { get; set; }

		public string HashCode { get; set; }

		public long Size { get; set; }

		public string Path { get; set; }

		#endregion
	}
}
