/*
 * Contract for account records (AccessInfo) with their ProjectSpace lists, and for SyncItem
 * entries kept per account. Methods that take an IDbConnection can be called with the connection
 * ExecuteTransaction hands to its action, so several writes share one connection.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface IProomSyncDataService : IBaseDataService
	{
		IReadOnlyCollection<AccessInfo> GetAccessInfos(IDbConnection connection = null);

		/// <summary>
		/// The account and its project spaces are passed together, so one call writes both.
		/// </summary>
		void InsertOrUpdateAccessInfo(AccessInfo accessInfo, IReadOnlyCollection<ProjectSpace> projectSpaces);

		/// <summary>
		/// maxFileSize is nullable like AccessInfo.MaxFileSize and is passed in the same call as
		/// the project spaces.
		/// </summary>
		void UpdateProjectSpaces(Guid id, int? maxFileSize, IReadOnlyCollection<ProjectSpace> projectSpaces);

		void UpdateAccessInfo(AccessInfo accessInfo);

		void InsertAccessInfo(AccessInfo accessInfo);

		void UpdateAccessInfoIsEnabled(Guid id, bool isEnabled);

		IReadOnlyCollection<ProjectSpace> GetProjectSpaces(Guid accessInfoId);

		void UpdateProjectSpaceMappedName(string id, string mappedName);

		void DeleteProjectSpace(Guid id, IDbConnection connection);

		IReadOnlyCollection<SyncItem> GetSyncItems(Guid accessInfoId);

		IReadOnlyCollection<SyncItem> GetSyncItemsByParentId(Guid parentId, Guid accessInfoId);

		SyncItem GetSyncItemById(Guid id, Guid accessInfoId, IDbConnection connection);

		void InsertSyncItem(SyncItem syncItem, IDbConnection connection);

		void UpdateSyncItem(SyncItem syncItem, IDbConnection connection);

		void DeleteSyncItems(IReadOnlyCollection<Guid> ids, Guid accessInfoId, IDbConnection connection);

		void UpdateSyncItemChangeState(Guid id, Guid accessInfoId, int changeState);

		void DeleteSyncItem(Guid id, Guid accessInfoId);
	}
}
