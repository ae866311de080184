/*
 * Contract for FileSyncItem records kept per account (AccessInfoId): lookups by account or by
 * parent id, and deletion by one id, by an id set or all at once.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface IFileSyncDataService : IBaseDataService
	{
		/// <summary>
		/// Insert and update take the caller's connection, so they can run inside the action given
		/// to ExecuteTransaction.
		/// </summary>
		int UpdateFileSyncItem(FileSyncItem fileSyncItem, IDbConnection connection);

		void InsertFileSyncItem(FileSyncItem fileSyncItem, IDbConnection connection);

		IReadOnlyCollection<FileSyncItem> GetFileSyncItems(Guid accessInfoId);

		IReadOnlyCollection<FileSyncItem> GetFileSyncItemsByIdParent(string idParent, Guid accessInfoId);

		int DeleteFileSyncItems(IReadOnlyCollection<string> ids, Guid accessInfoId);

		void DeleteAllFileSyncItems(Guid accessInfoId);

		void DeleteFileSyncItem(string id, Guid accessInfoId);
	}
}
