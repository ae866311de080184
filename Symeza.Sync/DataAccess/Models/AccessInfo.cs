/*
 * Account record: URI, user name and password, locale, name, member id, an optional file size
 * limit and an enabled flag; its Id keys the other records.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class AccessInfo
	{
		#region Properties

		public Guid Id { get; set; }

		public string Uri { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }

		public string Locale { get; set; }

		public string Name { get; set; }

		public Guid MemberId { get; set; }

		public int? MaxFileSize { get; set; }

		public bool IsEnabled { get; set; }

		#endregion
	}
}
