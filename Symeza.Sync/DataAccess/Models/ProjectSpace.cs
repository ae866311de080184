/*
 * A project space of an account (AccessInfoId), with its name, mapped names, flags for
 * synchronizing, locking and being found, an optional length and its client.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class ProjectSpace
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid AccessInfoId { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// UpdateProjectSpaceMappedName writes this field on its own.
		/// </summary>
		public string MappedName { get; set; }

		public string MappedNewName { get; set; }

		public bool Synchronize { get; set; }

		public bool Locked { get; set; }

		public bool Found { get; set; }

		public long? Length { get; set; }

		public string ClientName { get; set; }

		public Guid ClientId { get; set; }

		#endregion
	}
}
