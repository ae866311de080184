/*
 * Contract for SyncInformation pairs, which link an item on side 1 with one on side 2 per account,
 * and for the Operation and OperationStep log kept for sync runs. Queries cover counts, deleted
 * entries, items in error and items to sync; writes update versions and states per side. As in the
 * other services, methods taking an IDbConnection fit the action run by ExecuteTransaction.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface ISynchronizerDataService : IBaseDataService
	{
		IReadOnlyCollection<SyncInformation> GetSyncInformations(Guid? accessInfoId, string condition = "");

		int GetSyncInformationCountById1AndId2(string id1, string id2, Guid accessInfoId);

		/// <summary>
		/// The first pair of any account whose side 1 has this id, or null.
		/// </summary>
		SyncInformation GetSyncInformationById1(string id1);

		void InsertSyncInformation(SyncInformation syncInformation, IDbConnection connection);

		int UpdateSyncInformation(SyncInformation syncInformation, IDbConnection connection);

		int DeleteSyncInformationById1(string id1, Guid accessInfoId, IDbConnection connection);

		/// <summary>
		/// providerIndex selects one of the two sides; the FileState updates instead have a
		/// separate method for each side.
		/// </summary>
		int ModifySyncProviderData(SyncInformation syncInformation, int providerIndex);

		IReadOnlyCollection<string> GetDeletedRootIds(Guid accessInfoId);

		IReadOnlyCollection<SyncInformation> GetDeletedSyncInformations(Guid accessInfoId);

		void DeleteDeletedSyncInformations(string idParent1, Guid accessInfoId);

		void ResetSyncInformationsState(Guid accessInfoId);

		void UpdateSyncInformationVersion(Guid id, int providerIndex, string version, Guid accessInfoId, IDbConnection connection);

		void DeleteSyncInformations(IReadOnlyCollection<Guid> ids, Guid accessInfoId, IDbConnection connection);

		/// <summary>
		/// Operations are created from an id alone; end time and end flag are written through
		/// UpdateOperationEnd, step results through UpdateOperationStepResult.
		/// </summary>
		void InsertOperation(Guid id);

		void UpdateOperationStepResult(OperationStep operationStep);

		void InsertOperationStep(OperationStep operationStep);

		void UpdateOperationEnd(Operation operation);

		bool IsExistsSyncInformationWithPositiveState(Guid accessInfoId);

		void ClearDatabases();

		void UpdateSyncInformationState(Guid id, Guid accessInfoId, int syncState);

		void UpdateSyncInformationFileState1(Guid id, Guid accessInfoId, int fileState);

		void UpdateSyncInformationFileState2(Guid id, Guid accessInfoId, int fileState);

		void UpdateSyncInformationPositiveState(string id, int providerIndex, int syncState, Guid accessInfoId);

		void ResetErrors(Guid accessInfoId);

		IReadOnlyCollection<ItemWithError> GetItemsWithError();

		/// <summary>
		/// Steps can be read back by pair id or by a time window from fromTime to toTime.
		/// </summary>
		IReadOnlyCollection<OperationStep> GetOperationStepsByIdSyncInfo(Guid idSyncInfo);

		IReadOnlyCollection<OperationStep> GetOperationStepsByTime(DateTime fromTime, DateTime toTime);

		IReadOnlyCollection<ItemToSync> GetItemsToSync(Guid accessInfoId, int providerIndex);

		void DoStartOperations();
	}
}
