/*
 * Tracks one synchronized item as a pair of per-side entries, index 0 for the first provider and 1
 * for the second, and links the item into parent and child trees kept separately per side. Rows
 * are loaded from and saved to the sync-information store through ISynchronizerDataService, and
 * Save chooses insert or update by whether the row already exists. Change notifications from
 * either side update that side's entry and write it straight back. Comparing Version with
 * LastSyncVersion, and names and parents with the last-synced values, tells callers which side
 * changed.
 */
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.LocalResources;
using Symeza.ProSystem.Trace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Symeza.Sync {
	public class SyncStateFile : ISyncState {
		/// <summary>
		/// True once the row is known to be stored; Save then updates instead of inserting.
		/// </summary>
		private bool _ExistsInDatabase;
		/// <summary>
		/// One parent per side, indexed like _SyncState; null means the item sits at that side's
		/// root.
		/// </summary>
		private SyncStateFile[] _Parents;
		private List<SyncStateFile>[] _Children;
		private ISyncStateEntry[] _SyncState;

		internal bool IsSynchronized { get; set; }

		/// <summary>
		/// With no side-1 parent the item is on root level; otherwise only folders that are not
		/// deleted qualify.
		/// </summary>
		internal bool CanWorkOnSubEntrys() {
			if (Parents[0] == null) {
				//Items on root-level are always enabled
				return true;
			}
			//subdirectorys are only enabled if not new
			if (IsFolder && !IsDeletedFolder()) {
				if (!IsNew()) {
					return true;
				}
				if (SyncState == SyncState.None) {
					//if its still NONE, then the synchroniziation was aborted before directories are created => continue
					return true;
				}
			}

			return false;
		}

		public string GetDestinationPath() {
			var path = string.Empty;
			// Side 1 is used when its version moved since the last sync, else side 2; for example
			// Version "5" with LastSyncVersion "4" picks index 0.
			var index = SyncStates[0].LastSyncVersion != SyncStates[0].Version ? 0 : 1;

			var parent = Parents[index];
			// Builds the path from that side's parent chain only, without the item's own name, so
			// parents A then B give "A\B\" and a root-level item gives an empty string.
			while (parent != null) {
				path = parent.SyncStates[index].Name + "\\" + path;
				parent = parent.Parents[index];
			}
			return path;
		}

		public SyncStateFile[] Parents {
			get {
				return _Parents;
			}
		}

		ISyncState[] ISyncState.Parents {
			get {
				return _Parents;
			}
		}

		public Guid OperationStepId { get; set; }

		/// <summary>
		/// After a create, change, rename or move, the parent on the side that changed it (side 1
		/// unless only side 2 moved or side 1 has none) is stored as the last synced parent. With
		/// a parent on neither side it stays as it is.
		/// </summary>
		bool ISyncState.SubmitSynchronisation(ChangeType successfulAction) {
			if ((successfulAction & (ChangeType.Content | ChangeType.Create | ChangeType.Rename)) != ChangeType.None) {
				if (Parents[0] != null && (Parents[0].Id != LastSyncParentId || Parents[1] == null)) {
					LastSyncParentId = Parents[0].Id;
				} else if (Parents[1] != null) {
					LastSyncParentId = Parents[1].Id;
				}
			}
			// Returns true for any action, even when no flag matched and nothing was stored.
			return true;
		}

		bool ISyncState.SetSyncStateState(ISynchronizerDataService synchronizerDataService, SyncState newState, Guid accessInfoId) {
			// Repeated calls with the same state neither log nor touch the database.
			if (SyncState != newState) {
				SyncState = newState;
				log.Info(string.Format("Change syncstate for AccessInfoId: {0} to {1}", Id, SyncState));
				synchronizerDataService.UpdateSyncInformationState(Id, accessInfoId, (int)SyncState);
			}
			return true;
		}

		internal List<SyncStateFile>[] Children {
			get {
				return _Children;
			}
		}

		public bool Delete(ISynchronizerDataService synchronizerDataService, Guid accessInfoId, IDbConnection connection) {
			// The row is found by the side-1 id; true only when at least one row was removed.
			return synchronizerDataService.DeleteSyncInformationById1(SyncStates[0].Id, accessInfoId, connection) > 0;
		}

		/// <summary>
		/// Deletes rows whose parent id on side 1 or 2 is in ids, recursing first into their children
		/// so deeper levels go before their parents.
		/// </summary>
		private bool Delete(IDbCommand command, int side, List<string> ids) {
			// ids is expected to hold at least one entry, since the clause always ends in an IN
			// list.
			using (log.GetMethodTracer(command, side, ids.Count)) {
				var where = new StringBuilder(4000);
				where.AppendFormat("select c_id{0} from syncinformation where c_IdParent{0} in (", side);
				for (var i = 0; i < ids.Count; i++) {
					where.AppendFormat("@id{0},", i);
				}
				where[where.Length - 1] = ')';
				// With ids "a" and "b" and side 1 the text is "select c_id1 from syncinformation
				// where c_IdParent1 in (@id0,@id1)".
				command.CommandText = where.ToString();
				SetIdParameters(command, ids);
				var newIds = new List<string>();
				using (var reader = command.ExecuteReader()) {
					while (reader.Read()) {
						newIds.Add(reader[0] as string);
					}
				}

				// Children go first, so a deeper level is removed before the level that points to
				// it.
				if (newIds.Count > 0) {
					Delete(command, side, newIds);
				}
				where.Replace(String.Format("select c_id{0} from ", side), "delete from ");
				// The same IN clause is reused and only its select prefix turns into a delete.
				command.CommandText = where.ToString();
				// The recursive call cleared and rebound the shared command's parameters, so this
				// level's ids must be bound again.
				SetIdParameters(command, ids);
				// Zero deleted rows still counts as success.
				return command.ExecuteNonQuery() >= 0;
			}
		}

		private static void SetIdParameters(IDbCommand command, List<string> ids) {
			// Clearing first keeps parameters from an earlier use of the command from lingering; a
			// null id is bound as DBNull.
			command.Parameters.Clear();
			for (var i = 0; i < ids.Count; i++) {
				var parameter = command.CreateParameter();
				parameter.ParameterName = "@id" + i;
				parameter.Value = (object)ids[i] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
		}

		public string LastSyncName { get; set; }
		/// <summary>
		/// Guid.Empty means no parent has been recorded as last synced.
		/// </summary>
		internal Guid LastSyncParentId { get; set; }
		internal bool IsFolder { get; set; }
		public SyncState SyncStateOriginal { get; private set; }

		public Guid AccessInfoId {
			get; set;
		}

		/// <summary>
		/// The chained constructor sets up empty children and parents and a fresh Id, which this
		/// constructor then replaces with the stored id and both stored side entries.
		/// </summary>
		public SyncStateFile(Guid accessInfoId, SyncInformation syncInformation) : this(accessInfoId) {
			_ExistsInDatabase = true;
			_SyncState = new ISyncStateEntry[2];

			Id = syncInformation.Id;
			LastSyncName = syncInformation.LastSyncName;
			LastSyncParentId = syncInformation.LastSyncParentId;
			IsFolder = syncInformation.IsFolder;
			// A missing stored state becomes 0, and missing sizes below become 0 too.
			SyncStateOriginal = (SyncState)(syncInformation.SyncStateOrg == null ? 0 : (int)syncInformation.SyncStateOrg);

			_SyncState[0] = new SyncStateEntry {
				Id = syncInformation.Id1,
				IdParent = syncInformation.IdParent1,
				Version = syncInformation.Version1,
				FileState = (ChangeType)syncInformation.FileState1,
				LastSyncVersion = syncInformation.LastSyncVersion1,
				Name = syncInformation.Name1,
				Size = (syncInformation.FileSize1 == null ? 0 : (long)syncInformation.FileSize1)
			};
			_SyncState[1] = new SyncStateEntry {
				Id = syncInformation.Id2,
				IdParent = syncInformation.IdParent2,
				Version = syncInformation.Version2,
				FileState = (ChangeType)syncInformation.FileState2,
				LastSyncVersion = syncInformation.LastSyncVersion2,
				Name = syncInformation.Name2,
				Size = (syncInformation.FileSize2 == null ? 0 : (long)syncInformation.FileSize2),
			};
		}

		public ISyncStateEntry[] SyncStates {
			get {
				return _SyncState;
			}
		}

		public Guid Id { get; internal set; }

		internal bool ModifySyncProvider1Data(ISynchronizerDataService synchronizerDataService) {
			// The data service takes provider numbers 1 and 2, unlike the 0-based side index used
			// by the entry arrays.
			return ModifySyncProviderData(synchronizerDataService, providerIndex: 1);
		}

		internal bool ModifySyncProvider2Data(ISynchronizerDataService synchronizerDataService) {
			return ModifySyncProviderData(synchronizerDataService, providerIndex: 2);
		}

		private bool ModifySyncProviderData(ISynchronizerDataService synchronizerDataService, int providerIndex) {
			// True only when the service reports more than zero affected rows.
			return synchronizerDataService.ModifySyncProviderData(GetSyncInformation(), providerIndex) > 0;
		}

		public bool Save(ISynchronizerDataService synchronizerDataService, IDbConnection connection = null) {
			if (_ExistsInDatabase) {
				return Update(synchronizerDataService, connection);
			} else {
				return Insert(synchronizerDataService, connection);
			}
		}

		private bool Insert(ISynchronizerDataService synchronizerDataService, IDbConnection connection = null) {
			synchronizerDataService.InsertSyncInformation(GetSyncInformation(), connection);
			// The flag is set whatever the insert returns, so the next Save updates this row.
			_ExistsInDatabase = true;
			return _ExistsInDatabase;
		}

		private bool Update(ISynchronizerDataService synchronizerDataService, IDbConnection connection) {
			return synchronizerDataService.UpdateSyncInformation(GetSyncInformation(), connection) > 0;
		}

		private SyncInformation GetSyncInformation() {
			// Flattens both side entries into one record; SyncStateOriginal and Created are not
			// written back.
			return new SyncInformation {
				Id = Id,
				LastSyncName = LastSyncName,
				SyncState = (int)SyncState,
				LastSyncParentId = LastSyncParentId,
				IsFolder = IsFolder,
				LastOperationStep = OperationStepId,
				AccessInfoId = AccessInfoId,
				Id1 = _SyncState[0].Id,
				IdParent1 = _SyncState[0].IdParent,
				Version1 = _SyncState[0].Version,
				FileState1 = (int)_SyncState[0].FileState,
				FileSize1 = _SyncState[0].Size,
				LastSyncVersion1 = _SyncState[0].LastSyncVersion,
				Name1 = _SyncState[0].Name,
				Id2 = _SyncState[1].Id,
				IdParent2 = _SyncState[1].IdParent,
				Version2 = _SyncState[1].Version,
				FileState2 = (int)_SyncState[1].FileState,
				FileSize2 = _SyncState[1].Size,
				LastSyncVersion2 = _SyncState[1].LastSyncVersion,
				Name2 = _SyncState[1].Name
			};
		}

		internal static IEnumerable<SyncStateFile> Load(Guid accessInfoId, ISynchronizerDataService synchronizerDataService, string condition = "") {
			// ToList runs the query once, so enumerating the result does not query the store
			// again.
			return synchronizerDataService.
				GetSyncInformations(accessInfoId, condition).
				Select(x => new SyncStateFile(accessInfoId, x)).
				ToList();
		}

		/// <summary>
		/// A fresh item has a new Id, blank entries on both sides, no parents and is not yet
		/// stored, so its first Save inserts.
		/// </summary>
		public SyncStateFile(Guid accessInfoId) {
			Created = DateTime.UtcNow;
			_SyncState = new ISyncStateEntry[2];
			_SyncState[0] = new SyncStateEntry();
			_SyncState[1] = new SyncStateEntry();
			_Children = new List<SyncStateFile>[2];
			_Children[0] = new List<SyncStateFile>();
			_Children[1] = new List<SyncStateFile>();
			_Parents = new SyncStateFile[2];
			LastSyncName = String.Empty;
			LastSyncParentId = Guid.Empty;
			Id = Guid.NewGuid();
			AccessInfoId = accessInfoId;
		}

		public SyncState SyncState { get; set; }

		public DateTime Created { get; set; }

		internal void ModifyForNotify1(ISynchronizerDataService synchronizerDataService, INotifyData notifyData) {
			// Side index 0 here, while ModifyForNotify2 passes 1.
			ModifyForNotify(synchronizerDataService, notifyData, 0);
		}

		private void ModifyForNotify(ISynchronizerDataService synchronizerDataService, INotifyData notifyData, int providerIndex) {
			using (log.GetDebugMethodTracer(synchronizerDataService, notifyData, providerIndex)) {
				var change = notifyData.Change;
				var syncStateEntry = _SyncState[providerIndex];
				// An item known on both sides cannot be newly created, so the Create flag is
				// dropped from the change.
				if (!String.IsNullOrEmpty(_SyncState[0].Id) && !String.IsNullOrEmpty(SyncStates[1].Id)) {
					change &= ~ChangeType.Create;
				} else if (String.IsNullOrEmpty(_SyncState[0].Id) || String.IsNullOrEmpty(_SyncState[1].Id)) {
					// When one side has no id yet, any RemoveChanged bit turns the change into a
					// plain Create.
					if ((change & ChangeType.RemoveChanged) > ChangeType.None) {
						change = ChangeType.Create;
					}
				}
				// Because && binds tighter than ||, a size change alone counts only when the new
				// size exceeds int.MaxValue; the same version with size 5 becoming 6 changes
				// nothing.
				if (syncStateEntry.Version != notifyData.Version ||
				    syncStateEntry.Size != notifyData.Size && notifyData.Size > int.MaxValue) {
					var oldVersion = syncStateEntry.Version;
					var oldName = syncStateEntry.Name;
					var oldChange = syncStateEntry.FileState;

					try {
						syncStateEntry.Name = notifyData.Name;
						syncStateEntry.Version = notifyData.Version;
						syncStateEntry.IdParent = notifyData.IdParent;
						syncStateEntry.Size = notifyData.Size;
						syncStateEntry.FileState = change;
						if (providerIndex == 0) {
							ModifySyncProvider1Data(synchronizerDataService);
						} else {
							ModifySyncProvider2Data(synchronizerDataService);
						}
						// Returns straight after the write, so no other step follows a successful
						// update.
						return;
					} catch {
						//roll back
						syncStateEntry.Version = oldVersion;
						// On failure Version, FileState and Name get their old values back before
						// the exception is passed on.
						syncStateEntry.FileState = oldChange;
						syncStateEntry.Name = oldName;
						throw;
					}
				}
			}
		}

		internal SynchronizationState GetSynchronizationState(IDataProvider[] provider, out string message) {
			if (Parents[1] != null) {
				// A child of side 2's root is reported as NotInSyncArea when that provider cannot
				// synchronize it.
				if (Parents[1].Id.ToString() == provider[1].GetRootId() && !provider[1].CanSynchronizeRoot(SyncStates[1])) {
					message = string.Empty;
					return SynchronizationState.NotInSyncArea;
				}
			}
			// A current state of None falls back to the state stored when the row was loaded.
			var syncState = SyncState == SyncState.None ? SyncStateOriginal : SyncState;
			switch (syncState) {
				case SyncState.Canceled:
				case SyncState.Suspended:
					message = string.Empty;
					return SynchronizationState.Aborted;
				case SyncState.SyncWishCanceled:
				case SyncState.SyncErrorDataIntegrityPossible:
				case SyncState.ErrorConnection:
					// The error, change and both-sides messages all use the side-1 name.
					message = String.Format(MessageResources.HasSynchronizationError, SyncStates[0].Name);
					return SynchronizationState.Error;
				case SyncState.None:
					// Only with the resolved state still None are the versions compared to decide
					// what is out of date.
					var file1Changed = SyncStates[0].NeedToSynchronize();
					var file2Changed = SyncStates[1].NeedToSynchronize();
					if (file1Changed && file2Changed) {
						message = string.Format(MessageResources.ItemChangedOnBothSide, SyncStates[0].Name);
						return SynchronizationState.NotUpToDate;
					}
					if (file1Changed) {
						message = string.Format(MessageResources.LocalItemChanged, SyncStates[0].Name);
						return SynchronizationState.NotUpToDate;
					}
					if (file2Changed) {
						message = string.Format(MessageResources.RemoteItemChanged, SyncStates[0].Name);
						return SynchronizationState.NotUpToDate;
					}
					message = string.Empty;
					return SynchronizationState.Ok;
				// Success maps to NotInSyncArea.
				case SyncState.Success:
					message = string.Empty;
					return SynchronizationState.NotInSyncArea;
				default:
					message = string.Empty;
					return SynchronizationState.Ok;
			}
		}

		internal void ModifyForNotify2(ISynchronizerDataService synchronizerDataService, INotifyData notifyData) {
			ModifyForNotify(synchronizerDataService, notifyData, 1);
		}

		public override string ToString() {
			return String.Format("{0}: {1} {2}", LastSyncName, _SyncState[0], _SyncState[1]);
		}

		/// <summary>
		/// The sides whose version moved since the last synchronisation: side 1 gives
		/// Provider1ToProvider2, side 2 Provider2ToProvider1, both Conflict.
		/// </summary>
		public SynchronizeDirection NeedToSynchronize() {
			var result = SynchronizeDirection.None;
			// Both flags set together give the combined value.
			if (NeedToSynchronize(SynchronizeDirection.Provider1ToProvider2)) {
				result |= SynchronizeDirection.Provider1ToProvider2;
			}
			if (NeedToSynchronize(SynchronizeDirection.Provider2ToProvider1)) {
				result |= SynchronizeDirection.Provider2ToProvider1;
			}
			return result;
		}

		internal bool NeedToSynchronize(SynchronizeDirection syncDirection) {
			switch (syncDirection) {
				case SynchronizeDirection.Provider1ToProvider2: {
						// Any other value, including combined flags, falls through and yields
						// false.
						return _SyncState[0].LastSyncVersion != _SyncState[0].Version;
					}
				case SynchronizeDirection.Provider2ToProvider1: {
						return _SyncState[1].LastSyncVersion != _SyncState[1].Version;
					}
			}
			return false;
		}

		internal static SyncStateFile Create(Guid accessInfoId, int providerIndex, INotifyData notifyData) {
			// The notified side gets the notification data, while the other side is blanked with
			// empty strings, so IsNew is true.
			var result = new SyncStateFile(accessInfoId);
			var notifySyncState = result._SyncState[providerIndex];
			var otherSyncState = ((providerIndex == 0) ? result._SyncState[1] : result._SyncState[0]);
			otherSyncState.Id = string.Empty;
			notifySyncState.Id = notifyData.Id;
			otherSyncState.IdParent = string.Empty;
			notifySyncState.IdParent = notifyData.IdParent;
			notifySyncState.FileState = notifyData.Change;
			otherSyncState.FileState = ChangeType.None;
			otherSyncState.LastSyncVersion = string.Empty;
			// An empty LastSyncVersion makes the notified side count as changed whenever its
			// Version is not empty.
			notifySyncState.LastSyncVersion = string.Empty;
			otherSyncState.Version = string.Empty;
			notifySyncState.Version = notifyData.Version;
			notifySyncState.Size = notifyData.Size;
			result.IsFolder = notifyData.IsFolder;
			notifySyncState.Name = notifyData.Name;
			return result;
		}

		internal void AddChildren(int providerindex, SyncStateFile entry) {
			// Sets both directions of the link, but does not remove the entry from any earlier
			// parent's list.
			_Children[providerindex].Add(entry);
			entry._Parents[providerindex] = this;
		}

		internal void MarkAsNew(int indexProviderChanged) {
			var otherSide = (indexProviderChanged == 0) ? 1 : 0;
			// A blank entry has an empty Id, so IsNew then reports true.
			_SyncState[otherSide] = new SyncStateEntry();
			_SyncState[indexProviderChanged].FileState = ChangeType.Create;
			// Clearing LastSyncVersion makes the changed side count as needing synchronization.
			SyncStates[indexProviderChanged].LastSyncVersion = string.Empty;
		}

		internal bool IsNew() {
			// Only an exact empty string counts, so a null Id does not mark the item as new.
			return (SyncStates[0].Id == string.Empty || SyncStates[1].Id == string.Empty);
		}

		internal bool NamesAreDifferent() {
			// The comparison ignores case, so "Doc.txt" and "doc.TXT" are not different.
			return string.Compare(SyncStates[0].Name, SyncStates[1].Name, StringComparison.InvariantCultureIgnoreCase) != 0;
		}

		internal bool ParentsAreDifferent() {
			if (IsNew()) {
				return false;
			}
			// Compares parent objects by reference; new items always report false.
			return _Parents[0] != _Parents[1];
		}

		internal ChangeOnSide GetParentChanging() {
			// A missing parent counts as changed, so an item at root on both sides gives
			// BothSides.
			var parent1changed = (Parents[0] == null || Parents[0].Id != LastSyncParentId);
			var parent2changed = (Parents[1] == null || Parents[1].Id != LastSyncParentId);
			if (parent1changed && parent2changed) {
				return ChangeOnSide.BothSides;
			} else if (parent1changed) {
				return ChangeOnSide.Provider1;
			} else if (parent2changed) {
				return ChangeOnSide.Provider2;
			}
			return ChangeOnSide.None;
		}

		internal ChangeOnSide GetNameChanging() {
			// Unlike NamesAreDifferent this comparison is case-sensitive: with LastSyncName "a",
			// side 1 "A" and side 2 "a" the result is Provider1.
			var name1changed = SyncStates[0].Name != LastSyncName;
			var name2changed = SyncStates[1].Name != LastSyncName;
			if (name1changed && name2changed) {
				return ChangeOnSide.BothSides;
			} else if (name1changed) {
				return ChangeOnSide.Provider1;
			} else if (name2changed) {
				return ChangeOnSide.Provider2;
			}
			return ChangeOnSide.None;
		}

		internal void UseProom(ISynchronizerDataService synchronizerDataService) {
			// Reverts side 1 to the last-synced name and marks its current version as synced,
			// taking side 2's placement.
			SyncStates[0].Name = LastSyncName;
			SyncStates[0].LastSyncVersion = SyncStates[0].Version;
			SyncStates[0].FileState = ChangeType.None;
			if (Parents[0] != Parents[1]) {
				// Moves this item out of its old parent's side 1 child list and into the new
				// one's, so Children and Parents stay consistent; a missing parent has no list.
				Parents[0]?.Children[0].Remove(this);
				Parents[0] = Parents[1];
				Parents[0]?.Children[0].Add(this);
			}

			// Only side 1's data is written back.
			ModifySyncProvider1Data(synchronizerDataService);
		}

		internal SyncStateFile CreateAsNew(Guid accessInfoId, ISynchronizerDataService synchronizerDataService) {
			var newItem = new SyncStateFile(accessInfoId);
			// SyncStates returns the backing array, so these assignments swap the side-1 entries
			// between the two items.
			var replaceSyncState = newItem.SyncStates[0];
			newItem.SyncStates[0] = SyncStates[0];
			SyncStates[0] = replaceSyncState;
			// The new item takes the side-1 entry and parent, while this item keeps only side 2
			// and leaves its side-1 parent's child list.
			newItem.Parents[0] = Parents[0];
			newItem.Parents[1] = null;
			newItem.Parents[0]?.AddChildren(0, newItem);
			Parents[0]?.Children[0].Remove(this);
			Parents[0] = null;
			LastSyncName = String.Empty;
			LastSyncParentId = Guid.Empty;
			// Both items are marked Create on both sides, and this item's last-synced name and
			// parent were reset above.
			_SyncState[0].FileState = _SyncState[1].FileState = ChangeType.Create;
			newItem._SyncState[1].FileState = newItem._SyncState[0].FileState = ChangeType.Create;
			// Both rows are saved on the connection handed in by ExecuteTransaction.
			synchronizerDataService.ExecuteTransaction(connection => {
				Save(synchronizerDataService, connection);
				newItem.Save(synchronizerDataService, connection);
			});
			return newItem;
		}

		internal bool HasSynchronisationError() {
			return SyncState == SyncState.ErrorConnection || SyncState == SyncState.SyncErrorDataIntegrityPossible;
		}

		internal bool IsDeletedFolder() {
			return IsFolder && (SyncStates[0].IsDeleted() || SyncStates[1].IsDeleted());
		}

		internal bool IsDeleted() {
			return (SyncStates[0].IsDeleted() || SyncStates[1].IsDeleted());
		}

		internal void MakeCorrections() {
			// Each side is checked in turn, side 1 first.
			MakeCorrections(0);
			MakeCorrections(1);
		}

		private void MakeCorrections(int providerToCheck) {
			// A side deleted while the other side changed has its entry blanked.
			if (SyncStates[providerToCheck].IsDeleted()) {
				if (SyncStates[(providerToCheck == 0) ? 1 : 0].IsChanged()) {
					var syncStateEntry = SyncStates[providerToCheck];

					log.Info("Make correction on file {0} wiith AccessInfoId {2} that is deleted on side [{1}]",
						syncStateEntry.Name, providerToCheck, syncStateEntry.Id);
					// Clearing the Id makes IsNew true, so the item is treated as new from the
					// changed side.
					syncStateEntry.IdParent = syncStateEntry.Name = syncStateEntry.Id = String.Empty;
					syncStateEntry.Size = 0;
					syncStateEntry.Version = syncStateEntry.LastSyncVersion = "";
				}
			}
		}

		/// <summary>
		/// One tracer is shared by all instances, named after this class.
		/// </summary>
		private static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);
	}
}
