using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.IO.LocalResources;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// The local side of the synchronisation (provider 0): the account's folder
    /// &lt;root folder&gt;/&lt;account name&gt;, whose top-level folders are the project spaces. What
    /// was last seen there is kept as an index in the file-sync database; a refresh compares the
    /// folder with it and reports every entry present.
    /// </summary>
    public class FileProvider : IDataProvider
    {
        internal enum SaveOperation { Insert, Update }

        internal const string RootId = "ROOTID";

        /// <summary>
        /// The root folder the index was made for, in the index database.
        /// </summary>
        internal const string SyncFolderKey = "SyncFolder";

        const int NotifyBatchSize = 500;
        static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);

        readonly string _Name;
        readonly SyncSettings _SyncSettings;
        readonly IDataAccessFactory _DataAccessFactory;
        readonly Dictionary<string, int> _FilteredOut = new Dictionary<string, int>();
        string _RootFolder;
        IFileSyncDataService _DataService;
        DirectoryWatcher _Watcher;
        ISynchronizer _Synchronizer;
        ISynchronizerTrigger _Trigger;
        bool _Synchronizing;

        public FileProvider(string name, SyncSettings syncSettings, IDataAccessFactory dataAccessFactory)
        {
            _Name = name;
            _SyncSettings = syncSettings;
            _DataAccessFactory = dataAccessFactory;
        }

        /// <summary>
        /// Called inside Explorer, where creation times are only read.
        /// </summary>
        public static void UseForExplorerExtension(string name)
        {
            log.Info("Used by", name);
            DirFile.ReadOnly = true;
        }

        public ProviderType Type => ProviderType.LocalFilesystem;

        public string UserId => Environment.UserName;

        internal DirectoryInfo DirectoryRoot { get; private set; }

        internal FileDataList FileData { get; private set; }

        /// <summary>
        /// True when the root folder is no longer the one the index was made for.
        /// </summary>
        public bool ConfigurationChanged
        {
            get
            {
                var rootFolder = _DataAccessFactory.GetRegistryHandler().GetRootFolder();
                return rootFolder != _RootFolder || _DataService.GetValue(SyncFolderKey) != rootFolder;
            }
        }

        public void Init()
        {
            using (log.GetMethodTracer(_Name))
            {
                Open();
                if (_DataService.GetValue(SyncFolderKey) == null)
                    _DataService.SaveValue(SyncFolderKey, _RootFolder);
                FileData.SetData(_DataService.GetFileSyncItems(_SyncSettings.AccessInfoId).Select(item => new FileData(item)).ToList());
                StartWatcher();
            }
        }

        /// <summary>
        /// The account's folder and the index database under the root folder set now; the index
        /// starts empty.
        /// </summary>
        void Open()
        {
            _RootFolder = _DataAccessFactory.GetRegistryHandler().GetRootFolder();
            DirectoryRoot = Directory.CreateDirectory(Path.Combine(_RootFolder, _SyncSettings.Name));
            _DataService = _DataAccessFactory.GetFileSyncDataService(_Name);
            _DataService.CheckDb();
            FileData = new FileDataList { RootDirectory = DirectoryRoot.FullName };
        }

        /// <summary>
        /// A change in the folder asks the service for a refresh, except the paths being written
        /// here and while the engine synchronises.
        /// </summary>
        void StartWatcher()
        {
            _Watcher?.Dispose();
            _Watcher = new DirectoryWatcher(DirectoryRoot);
            _Watcher.Filter = change => IsFilteredOut(change.FullName) || IsFilteredOut(change.OldName);
            _Watcher.Enable(changes =>
            {
                if (!_Synchronizing)
                    _Trigger?.ForceRefresh(this);
            });
        }

        public void SetSynchronizerInterface(ISynchronizer synchronizer)
        {
            _Synchronizer = synchronizer;
        }

        public void SetCulture(CultureInfo culture)
        {
            Messages.Culture = culture;
            RootFolderControlRes.Culture = culture;
        }

        public void SetCallbackToConfigurator(ISynchronizerTrigger trigger)
        {
            _Trigger = trigger;
        }

        public bool CanReset(out string message)
        {
            message = string.IsNullOrEmpty(_DataAccessFactory.GetRegistryHandler().GetRootFolder()) ? Messages.NoConfiguration : string.Empty;
            return message.Length == 0;
        }

        /// <summary>
        /// Starts the index afresh for the root folder set now.
        /// </summary>
        public bool Reset(out string message)
        {
            try
            {
                Open();
                _DataService.DeleteAllFileSyncItems(_SyncSettings.AccessInfoId);
                _DataService.SaveValue(SyncFolderKey, _RootFolder);
                StartWatcher();
                message = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                log.TraceException(e);
                message = Messages.ErrorSaveConfiguration;
                return false;
            }
        }

        public string GetRootId()
        {
            return RootId;
        }

        /// <summary>
        /// Compares the folder with the index by id, saves the differences and notifies every entry
        /// present. A change stays in the entry's State, and is reported again, until SubmitChanges.
        /// </summary>
        public RefreshStateResult RefreshState(Func<bool> isStopRequested)
        {
            using (var tracer = log.GetMethodTracer())
            {
                List<FileData> present;
                try
                {
                    present = Scan();
                }
                catch (Exception e)
                {
                    tracer.TraceException(e);
                    return new RefreshStateResult { Successful = false, Message = e.Message, ErrorFlag = ResultError.FileSystemError };
                }

                var known = FileData.GetEntryById();
                var inserts = new List<FileData>();
                var updates = new List<FileData>();
                foreach (var entry in present)
                {
                    FileData before;
                    if (!known.TryGetValue(entry.Id, out before))
                    {
                        entry.State = ChangeType.Create;
                        inserts.Add(entry);
                        continue;
                    }
                    known.Remove(entry.Id);
                    var change = ChangeType.None;
                    if (entry.Name != before.Name || entry.IdParent != before.IdParent)
                        change |= ChangeType.Rename;
                    if (entry.Type == FileSystemType.File && (entry.LastWriteTimeUtc != before.LastWriteTimeUtc || entry.size != before.size))
                        change |= ChangeType.Content;
                    entry.State = before.State | change;
                    if (change != ChangeType.None)
                        updates.Add(entry);
                }

                if (inserts.Count + updates.Count > 0)
                {
                    _DataService.ExecuteTransaction(connection =>
                    {
                        foreach (var entry in inserts)
                            _DataService.InsertFileSyncItem(entry.ToFileSyncItem(_SyncSettings.AccessInfoId), connection);
                        foreach (var entry in updates)
                            _DataService.UpdateFileSyncItem(entry.ToFileSyncItem(_SyncSettings.AccessInfoId), connection);
                    });
                }
                if (known.Count > 0)
                    _DataService.DeleteFileSyncItems(known.Keys.ToList(), _SyncSettings.AccessInfoId);
                FileData.SetData(present);
                tracer.Trace("present", present.Count, "new", inserts.Count, "changed", updates.Count, "gone", known.Count);

                var notifications = present.Select(entry => (INotifyData)new NotifyData(entry)).ToList();
                for (int i = 0; i < notifications.Count; i += NotifyBatchSize)
                {
                    if (isStopRequested() || !_Synchronizer.NotifyItems(notifications.GetRange(i, Math.Min(NotifyBatchSize, notifications.Count - i))))
                        return new RefreshStateResult { Successful = false, Message = string.Empty, ErrorFlag = ResultError.CancelByUser };
                }
                return new RefreshStateResult { Successful = true };
            }
        }

        /// <summary>
        /// The entries under the account's folder. Entries sharing a creation time (copies, or
        /// entries written within one clock tick) would share an id: all but one are given a later
        /// unique time, the one the index knows at that place keeping it, and the folder is read
        /// again so that children point at their parent's new id. One that cannot be given a time
        /// is left out.
        /// </summary>
        List<FileData> Scan()
        {
            for (int pass = 0; ; pass++)
            {
                string hashCode;
                var scanned = ReplicationDirectory.GetFilesFromFilesystem(RootId, DirectoryRoot.FullName, false, out hashCode, null);
                var duplicates = scanned.GetEntriesWithDuplicateDates();
                if (duplicates.Count == 0)
                    return scanned.ToList();

                var used = new HashSet<DateTime>(scanned.Concat(FileData).Select(entry => entry.CreationDateUTC));
                foreach (var group in duplicates.Values)
                {
                    var keep = group.FirstOrDefault(entry =>
                    {
                        var before = FileData.Find(entry.Id);
                        return before != null && before.Name == entry.Name && before.IdParent == entry.IdParent;
                    }) ?? group[0];
                    foreach (var entry in group.Where(entry => entry != keep))
                    {
                        if (pass == 0)
                            MakeTimeStampUnique(entry, used);
                        else
                            scanned.Remove(entry);
                    }
                }
                if (pass > 0)
                    return scanned.ToList();
            }
        }

        public void RefreshInformation(string id)
        {
        }

        IFileMetadata IDataProvider.GetInformation(string id)
        {
            return GetInformation(id);
        }

        /// <summary>
        /// Null for an entry that is gone from the disk; the root answers for the account's folder.
        /// </summary>
        internal FileMetadata GetInformation(string id)
        {
            if (id == RootId)
            {
                return new FileMetadata
                {
                    Id = RootId,
                    IdParent = string.Empty,
                    Name = DirectoryRoot.Name,
                    FullName = DirectoryRoot.FullName,
                    Type = FileSystemType.Directory,
                    Version = "1",
                };
            }
            var information = FileData.GetInformation(id);
            if (information == null)
                return null;
            var exists = information.Type == FileSystemType.Directory ? Directory.Exists(information.FullName) : File.Exists(information.FullName);
            return exists ? information : null;
        }

        public IFileOperationResult FileOperation(IFileOperationData data)
        {
            return new FileOperation(this, data, null).StartAction();
        }

        /// <summary>
        /// The content of a file for an upload; the file may be open elsewhere.
        /// </summary>
        public FileOpenResult Open(string id)
        {
            var information = GetInformation(id);
            if (information == null)
                return new FileOpenResult { Exception = new FileNotFoundException(id) };
            try
            {
                return new FileOpenResult { Stream = new FileStream(information.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) };
            }
            catch (Exception e)
            {
                return new FileOpenResult { Exception = e };
            }
        }

        /// <summary>
        /// The engine has taken the entry's changes.
        /// </summary>
        public void SubmitChanges(string id)
        {
            var entry = FileData.Find(id);
            if (entry != null && entry.State != ChangeType.None)
            {
                entry.ResetState();
                Save1Element(entry, SaveOperation.Update);
            }
        }

        /// <summary>
        /// Nothing is left over: FileOperation removes its temp files itself.
        /// </summary>
        public void SynchronisationFinishForItem(IFileMetadata metadata)
        {
        }

        public bool CanSynchronize(SynchronizeDirection direction, ISyncStateEntry own, ISyncStateEntry other)
        {
            return true;
        }

        public bool CanSynchronizeRoot(ISyncStateEntry entry)
        {
            return true;
        }

        public bool CanSynchronizeFile(string path, long size)
        {
            return true;
        }

        /// <summary>
        /// The folder name for a new project space from the server: its name with the characters
        /// the file system refuses replaced, and " (1)", " (2)" … added while the name is taken.
        /// </summary>
        public string CreateNameForRootElement(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var validName = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            var result = validName;
            for (int i = 1; Directory.Exists(Path.Combine(DirectoryRoot.FullName, result)) || File.Exists(Path.Combine(DirectoryRoot.FullName, result)); i++)
                result = string.Format("{0} ({1})", validName, i);
            return result;
        }

        public void SetNewNameForRootElement(string id, string name)
        {
        }

        public void SetSynchronizingFlag(bool synchronizing)
        {
            _Synchronizing = synchronizing;
        }

        #region used by FileOperation
        /// <summary>
        /// Removes the entry and everything below it from the index.
        /// </summary>
        internal void DeleteFromDatabase(string id)
        {
            var removed = FileData.GetTreeFromGuid(id).ToList();
            var entry = FileData.Find(id);
            if (entry != null)
                removed.Add(entry);
            foreach (var item in removed)
                FileData.Remove(item);
            _DataService.DeleteFileSyncItems(removed.Select(item => item.Id).Concat(new[] { id }).Distinct().ToList(), _SyncSettings.AccessInfoId);
        }

        /// <summary>
        /// Watcher events for the path are dropped until as many removes as adds.
        /// </summary>
        internal void FilterOutFromWatchListAdd(string path)
        {
            lock (_FilteredOut)
            {
                int count;
                _FilteredOut.TryGetValue(path, out count);
                _FilteredOut[path] = count + 1;
            }
        }

        internal void FilterOutFromWatchListRemove(string path)
        {
            lock (_FilteredOut)
            {
                int count;
                if (!_FilteredOut.TryGetValue(path, out count))
                    return;
                if (count > 1)
                    _FilteredOut[path] = count - 1;
                else
                    _FilteredOut.Remove(path);
            }
        }

        bool IsFilteredOut(string path)
        {
            lock (_FilteredOut)
            {
                return path != null && _FilteredOut.ContainsKey(path);
            }
        }

        /// <summary>
        /// A path that does not exist, on the volume of the root folder but outside the watched
        /// folder (databases/temp).
        /// </summary>
        internal string GetTempFile(string name)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_DataService.DataBaseFullFolder, "temp"));
            return Path.Combine(folder.FullName, Guid.NewGuid().ToString("N") + Path.GetExtension(name));
        }

        /// <summary>
        /// Gives the entry a creation time no other entry of the index has (a tick later for each
        /// try), sets it on disk and reads it back; the id follows. False when it cannot be set.
        /// </summary>
        internal bool MakeTimeStampUnique(FileData fileData)
        {
            return MakeTimeStampUnique(fileData, new HashSet<DateTime>(FileData.Where(entry => entry != fileData).Select(entry => entry.CreationDateUTC)));
        }

        bool MakeTimeStampUnique(FileData fileData, HashSet<DateTime> used)
        {
            var time = fileData.CreationDateUTC;
            while (used.Contains(time))
                time = time.AddTicks(1);
            try
            {
                DirFile.SetCreationTimeUtc(fileData.Type, fileData.FullName, time);
                if (DirFile.GetCreationTimeUtc(fileData.Type, fileData.FullName) != time)
                    return false;
            }
            catch (Exception e)
            {
                log.TraceException(e, fileData.FullName);
                return false;
            }
            used.Add(time);
            fileData.CreationDateUTC = time;
            fileData.Id = IO.FileData.GetId(time);
            return true;
        }

        internal void Save1Element(FileData fileData, SaveOperation operation)
        {
            var item = fileData.ToFileSyncItem(_SyncSettings.AccessInfoId);
            if (operation == SaveOperation.Insert)
                _DataService.InsertFileSyncItem(item, null);
            else
                _DataService.UpdateFileSyncItem(item, null);
        }

        /// <summary>
        /// A file the synchronisation rewrote: its entry takes the new last write time and size, so
        /// the next refresh sees no local change.
        /// </summary>
        internal void SaveLastWriteTime(FileData fileData)
        {
            var entry = FileData.Find(fileData.Id);
            if (entry == null)
                return;
            entry.LastWriteTimeUtc = fileData.LastWriteTimeUtc;
            entry.size = fileData.size;
            Save1Element(entry, SaveOperation.Update);
        }
        #endregion

        public void Dispose()
        {
            _Watcher?.Dispose();
            _DataService?.ClearAllPools();
        }
    }
}
