/*
 * Reads synchronisation records from the two data services and turns them into view models: files
 * still to synchronise, items that failed, and the history of operation steps. Most queries fetch
 * the account list once and use it to find the account name that matches each record's
 * AccessInfoId. Folder records go into dictionaries keyed by id + "_" + AccessInfoId, so that a
 * chain of parent ids can be followed upward to build a backslash-separated folder path. File
 * listing also asks the local and remote filesystem providers in the container whether each file
 * can be synchronised. Instances come only from Create, since the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync
{
    public class SynchronizerQuery : ISynchronizerQuery
    {
        /// <summary>
        /// Container from which GetFileOperations looks up the local and remote filesystem
        /// providers by ProviderType.
        /// </summary>
        private DataProvidersContainer _provider;
        private readonly ISynchronizerDataService _synchronizerDataService;
        private readonly IProomSyncDataService _proomSyncDataService;

        private SynchronizerQuery(DataProvidersContainer provider, ISynchronizerDataService synchronizerDataService, IProomSyncDataService proomSyncDataService)
        {
            this._provider = provider;
            _synchronizerDataService = synchronizerDataService;
            _proomSyncDataService = proomSyncDataService;
        }

        public static SynchronizerQuery Create(DataProvidersContainer provider, ISynchronizerDataService synchronizerDataService, IProomSyncDataService proomSyncDataService)
        {
            return new SynchronizerQuery(provider, synchronizerDataService, proomSyncDataService);
        }

        /// <summary>
        /// Builds a SyncOperationStep view of a stored step. The step's StartTime is rewritten in
        /// place to local time. Any account name that does not match an AccessInfoId ends up null.
        /// FileType is Directory when MsgId contains "Folder" in any case, otherwise File.
        /// </summary>
        private SyncOperationStep ConvertSyncOperationStep(OperationStep step, IReadOnlyCollection<AccessInfo> accessInfos)
        {
            // DateTime.MinValue marks a missing start time and is left unconverted, so callers can
            // still recognise it.
            if (step.StartTime != DateTime.MinValue)
            {
                step.StartTime = step.StartTime.ToLocalTime();
            }

            var direction = (SynchronizeDirection)step.Direction;

            // A null EndTime becomes DateTime.MinValue, the same marker used for StartTime, and
            // only real times are converted.
            var endTime = step.EndTime ?? DateTime.MinValue;

            if (endTime != DateTime.MinValue)
            {
                endTime = endTime.ToLocalTime();
            }

            var message = Synchronizer.CreateMessageString(step.MsgId, step.Name, direction, step.Result, step.Para1, step.Para2, step.Para3, step.Para4, step.Para5);
            // Only the part of Result before the first '/' is compared, ignoring case, so
            // "ok/anything" counts as OK. A null or other Result gives Error.
            var state = step.Result?.Split('/')[0].ToUpper() == "OK" ? SyncOperationState.OK : SyncOperationState.Error;
            return new SyncOperationStep(accessInfos.FirstOrDefault(x => x.Id == step.AccessInfoId)?.Name)
            {
                Id = step.Id,
                FileId = step.IdSyncInfo,
                StartTime = step.StartTime,
                EndTime = endTime,
                Path = step.Path,
                Message = message,
                Action = (ChangeType)step.Action,
                Direction = direction,
                ResultMessage = step.ResultMessage,
                State = step.State,
                FileName = step.Name,
                Result = step.Result,
                OperationState = state,
                MessageResourceId = step.MsgId,
                FileType = (step.MsgId.IndexOf("Folder", StringComparison.InvariantCultureIgnoreCase) >= 0)
                 ? FileSystemType.Directory
                 : FileSystemType.File,
            };
        }

        /// <summary>
        /// Path is left empty here because folder paths can only be built once every folder record
        /// has been read. A null account list gives a null AccountName.
        /// </summary>
        private SyncOperationInformation Converter(ItemToSync item, IReadOnlyCollection<AccessInfo> accessInfos)
        {
            return new SyncOperationInformation
            {
                Id = item.Id,
                AccessInfoId = item.AccessInfoId,
                FileId = item.FileId,
                FileIdParent = item.IdParent,
                Name = item.Name,
                Size = item.Size,
                IsFolder = item.IsFolder,
                SyncState = (SyncState)item.SyncState,
                Path = string.Empty,
                AccountName = accessInfos != null ? accessInfos.FirstOrDefault(x => x.Id == item.AccessInfoId)?.Name : null,
            };
        }

        /// <summary>
        /// Makes three passes: index folders and collect failing items, build their paths, then map
        /// them to SyncError. Dictionary.Add throws if two folders share an id and account on the
        /// same side.
        /// </summary>
        List<SyncError> ISynchronizerQuery.GetFileOperationsWithErrors()
        {
            List<SynchronizationError> itemsWithError = new List<SynchronizationError>();
            Dictionary<string, SynchronizationError> directorysLocal = new Dictionary<string, SynchronizationError>();
            Dictionary<string, SynchronizationError> directorysRemote = new Dictionary<string, SynchronizationError>();

            IEnumerable<SynchronizationError> itemsWithErrors = _synchronizerDataService.GetItemsWithError().Select(SynchronizationError.Create);
            IReadOnlyCollection<AccessInfo> accessInfos = this._proomSyncDataService.GetAccessInfos();

            foreach (var item in itemsWithErrors)
            {
                if (item.IsFolder)
                {
                    if (item.Id1 != string.Empty)
                    {
                        directorysLocal.Add(item.Id1 + "_" + item.AccessInfoId, item);
                    }

                    if (item.Id2 != string.Empty)
                    {
                        directorysRemote.Add(item.Id2 + "_" + item.AccessInfoId, item);
                    }
                }

                // A folder can be indexed for path building and also reported as an error itself.
                if (item.HasError())
                {
                    itemsWithError.Add(item);
                }
            }

            // Paths are built only after the first loop ends, because a parent folder may come
            // after its children in the data.
            foreach (var error in itemsWithError)
            {
                // The local path follows Name1/IdParent1 through the local index, and the remote
                // path follows Name2/IdParent2 through the remote one.
                error.LocalPath = GetDirectoryName(error.IdParent1, error.AccessInfoId, directorysLocal, p => p.Name1, p => p.IdParent1);
                error.RemotePath = GetDirectoryName(error.IdParent2, error.AccessInfoId, directorysRemote, p => p.Name2, p => p.IdParent2);
            }

            var syncErrors = new List<SyncError>();
            foreach (var element in itemsWithError)
            {
                var account = accessInfos.FirstOrDefault(x => x.Id == element.AccessInfoId);
                var syncError = new SyncError
                {
                    Id = element.Id,
                    Message = element.Result,
                    AdvanceMessage = element.ResultMessage,
                    Upload = element.Direction == SynchronizeDirection.Provider1ToProvider2,
                    Action = element.Action.ToString(),
                    IsFolder = element.IsFolder,
                    AccountName = account?.Name,
                };

                // An error in the Provider1ToProvider2 direction is an upload, so the local name and path
                // describe it. Any other direction uses the remote ones.
                if (syncError.Upload)
                {
                    syncError.Name = element.Name1;
                    syncError.Path = element.LocalPath;
                }
                else
                {
                    syncError.Name = element.Name2;
                    syncError.Path = element.RemotePath;
                }

                syncErrors.Add(syncError);
            }

            return syncErrors;
        }

        List<SyncOperationInformation> ISynchronizerQuery.GetFileOperations(int providerId, bool checkForCanSynchronize)
        {
            return GetFileOperations(providerId, checkForCanSynchronize);
        }

        /// <summary>
        /// Passing false sends GetFileOperations into its inverse mode, which returns the files the
        /// remote provider refuses.
        /// </summary>
        List<SyncOperationInformation> ISynchronizerQuery.GetFileOperationsNotSynchronized(int providerId)
        {
            return GetFileOperations(providerId, false);
        }

        List<SyncOperationStep> ISynchronizerQuery.GetSyncOperationsForItem(Guid itemId)
        {
            // An empty id returns an empty list without querying the data service.
            if (itemId == Guid.Empty)
            {
                return new List<SyncOperationStep>();
            }

            var accessInfos = this._proomSyncDataService.GetAccessInfos();
            return _synchronizerDataService.GetOperationStepsByIdSyncInfo(itemId).Select(x => ConvertSyncOperationStep(x, accessInfos)).ToList();
        }

        List<SyncOperationStep> ISynchronizerQuery.GetSyncOperations(DateTime fromTime, DateTime toTime)
        {
            // A reversed range is swapped, so (10:00, 09:00) queries 09:00 to 10:00.
            if (fromTime > toTime)
            {
                var dated = toTime;
                toTime = fromTime;
                fromTime = dated;
            }

            var accessInfos = this._proomSyncDataService.GetAccessInfos();
            var allSteps = _synchronizerDataService.GetOperationStepsByTime(fromTime, toTime).Select(x => this.ConvertSyncOperationStep(x, accessInfos));

            //If the itemId has multiple errors, we only care about the latest, see PBI#7788
            List<SyncOperationStep> steps = new List<SyncOperationStep>();
            // Holds, for each FileId, the latest error step seen since that file's last non-error
            // step.
            Dictionary<Guid, SyncOperationStep> fileIdAndStepCache = new Dictionary<Guid, SyncOperationStep>();

            foreach (var s in allSteps)
            {
                // if error
                if (s.HasError())
                {
                    if (fileIdAndStepCache.ContainsKey(s.FileId))
                    {
                        var lastStep = fileIdAndStepCache[s.FileId];
                        // If CheckSame matches the earlier error, it is dropped and only the newer
                        // one stays. Otherwise both stay. For file F with errors A then A', where
                        // A' is the same as A, only A' remains.
                        if (lastStep.CheckSame(s))
                        {
                            // List.Remove removes the first element equal to lastStep.
                            steps.Remove(lastStep);
                        }

                        steps.Add(s);
                        fileIdAndStepCache[s.FileId] = s;
                    }
                    else
                    {
                        fileIdAndStepCache.Add(s.FileId, s);
                        steps.Add(s);
                    }
                }
                else
                {
                    // A non-error step resets the chain, so a later error for the file is not
                    // compared with errors from before it.
                    if (fileIdAndStepCache.ContainsKey(s.FileId))
                    {
                        fileIdAndStepCache.Remove(s.FileId);
                    }

                    steps.Add(s);
                }
            }

            return steps;
        }

        /// <summary>
        /// Splits items into folders and files by IsFolder, builds each file's folder path, then
        /// filters files through the providers. Folder lookups use FileIdParent + "_" +
        /// AccessInfoId, so a folder is found only if its Key has that form.
        /// </summary>
        private List<SyncOperationInformation> GetFileOperations(int providerId, bool checkForCanSynchronize = true)
        {
            Dictionary<string, SyncOperationInformation> files = new Dictionary<string, SyncOperationInformation>();
            Dictionary<string, SyncOperationInformation> directorys = new Dictionary<string, SyncOperationInformation>();
            IReadOnlyCollection<AccessInfo> accessInfos = this._proomSyncDataService.GetAccessInfos();

            foreach (var item in _synchronizerDataService.GetItemsToSync(Guid.Empty, providerId).Select(x => this.Converter(x, accessInfos)))
            {
                if (item.IsFolder)
                {
                    directorys.Add(item.Key, item);
                }
                else
                {
                    files.Add(item.Key, item);
                }
            }

            List<SyncOperationInformation> result = new List<SyncOperationInformation>();

            foreach (var file in files.Values)
            {
                if (file.IsFolder)
                {
                    continue;
                }

                // For a file whose parent is Sub and whose grandparent is Root, the path is
                // "Root\Sub\". It has a trailing backslash, leaves out the file's own name, and is
                // empty when the parent is unknown.
                file.Path = this.GetDirectoryName(file.FileIdParent, file.AccessInfoId, directorys);

                if (checkForCanSynchronize)
                {
                    // For provider 0 both providers are checked with size 1 instead of file.Size.
                    // In every other case both must accept the real size.
                    if (providerId == 0)
                    {
                        //Because meta data will be updated locally we have to check can synchronize local as well, it is un-avoidable. 
                        if (!this._provider.Get(ProviderType.RemoteFilesystem).CanSynchronizeFile(file.Path, 1) ||
                            !this._provider.Get(ProviderType.LocalFilesystem).CanSynchronizeFile(file.Path, 1))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!this._provider.Get(ProviderType.RemoteFilesystem).CanSynchronizeFile(file.Path, file.Size) ||
                            !this._provider.Get(ProviderType.LocalFilesystem).CanSynchronizeFile(file.Path, file.Size))
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    // In this mode only the remote provider is asked. A file it accepts is
                    // skipped, so the result holds only the files it refuses.
                    if (this._provider.Get(ProviderType.RemoteFilesystem).CanSynchronizeFile(file.Path, file.Size))
                    {
                        continue;
                    }
                }

                result.Add(file);
            }

            return result;
        }

        /// <summary>
        /// Builds a path by prepending each folder name, then moves to that folder's parent through
        /// getKey. It stops at the first id with no entry, so the chain is expected to reach one.
        /// </summary>
        private string GetDirectoryName(string id, Guid accessInfoId, Dictionary<string, SynchronizationError> directorys, Func<SynchronizationError, string> getName, Func<SynchronizationError, string> getKey)
        {
            string name = string.Empty;
            while (directorys.Keys.Contains(id + "_" + accessInfoId))
            {
                var item = directorys[id + "_" + accessInfoId];
                name = getName(item) + "\\" + name;
                id = getKey(item);
            }

            return name;
        }

        /// <summary>
        /// Same upward walk as the overload above, using Name and FileIdParent directly. It yields
        /// names from the root down, each followed by a backslash.
        /// </summary>
        private string GetDirectoryName(string id, Guid accessInfoId, Dictionary<string, SyncOperationInformation> directorys)
        {
            string name = string.Empty;
            while (directorys.Keys.Contains(id + "_" + accessInfoId))
            {
                var item = directorys[id + "_" + accessInfoId];
                name = item.Name + "\\" + name;
                id = item.FileIdParent;
            }

            return name;
        }
    }
}
