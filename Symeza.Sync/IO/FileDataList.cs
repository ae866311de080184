/*
 * Holds the list of synchronised file and folder entries alongside an id index, and resolves ids
 * to entries, parents, children and full disk paths. The index is rebuilt whole whenever Data is
 * assigned, and Add, Remove and Clear keep it in step with the list afterwards. Full paths are
 * built by walking parent ids up to a top-level entry and prefixing RootDirectory. Root paths for
 * HasValidPathToSynchronize sit in a separate list, filled by AddRootPath or, when that list is
 * empty, from the root entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Symeza.ProSystem.Trace;

namespace Symeza.Sync.IO
{
    [Serializable]
    public class FileDataList : IEnumerable<FileData>, IFileData
    {
        List<FileData> _data;
        /// <summary>
        /// Id index over _data; a plain Dictionary compares keys case-sensitively, so Find falls
        /// back to a case-insensitive scan of the list when a lookup here misses.
        /// </summary>
        Dictionary<string, FileData> _dataId;
        List<string> _RootDirectorys;
        static readonly PTracer log = PTrace.getTracer("Symeza.Sync", MethodBase.GetCurrentMethod().DeclaringType);
        private List<FileData> Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                // ToDictionary throws on two entries with the same Id, so an assigned list must
                // hold unique ids; later calls to Add only overwrite the index slot.
                _dataId = _data.ToDictionary(e => e.Id);
            }
        }
        public string RootDirectory { get; set; }
        /// <summary>
        /// Parent id that marks an entry as top level; IsTopLevel compares against this field, and
        /// the delete path in FileOperation compares against the same text.
        /// </summary>
        internal string RootId = "ROOTID";

        public FileDataList()
        {
            Data = new List<FileData>();
            _RootDirectorys = new List<string>();
        }
        internal FileDataDictionaryDate GetEntriesByDates()
        {
            return new FileDataDictionaryDate(Data);
        }
        internal FileDataDictionaryId GetEntryById()
        {
            return new FileDataDictionaryId(Data);
        }


        public FileData Get(string id)
        {
            return Find(id);
        }

        public override string ToString()
        {
            if (Data != null)
                return string.Format("FileDataList: #elements: {0}", Data.Count);
            else
                return "FileDataList: <null>";
        }

        /// <summary>
        /// Returns only dates that occur more than once, each with all entries that have it. The
        /// list stored in result is the same object as in duplicates, so entries met later still
        /// land in it. For three entries dated T, the first creates [e1], the second puts that list
        /// into result and appends e2, and the third appends e3, giving T → [e1, e2, e3].
        /// </summary>
        internal Dictionary<DateTime, List<FileData>> GetEntriesWithDuplicateDates()
        {
            var duplicates = new Dictionary<DateTime, List<FileData>>();
            var result = new Dictionary<DateTime, List<FileData>>();
            foreach (FileData entry in this.Data)
            {
                if (duplicates.ContainsKey(entry.CreationDateUTC))
                {
                    if (!result.ContainsKey(entry.CreationDateUTC))
                    {
                        result.Add(entry.CreationDateUTC, duplicates[entry.CreationDateUTC]);
                    }
                }
                else
                {
                    duplicates.Add(entry.CreationDateUTC, new List<FileData>());
                }

                duplicates[entry.CreationDateUTC].Add(entry);
            }
            return result;
        }

        /// <summary>
        /// A null IdParent is rewritten to empty on the stored entry itself, not only on the
        /// returned metadata. The last-write time comes from the file on disk, the creation time
        /// from the entry.
        /// </summary>
        public FileMetadata GetInformation(string id)
        {
            FileData entry = Find(id);
            if (entry != null && entry.IdParent == null)
            {
                entry.IdParent = string.Empty;
            }

            if (entry != null)
            {
                string fullname = GetFullName(id);
                FileInfo fi = new FileInfo(fullname);
                return new FileMetadata
                {
                    Id = id,
                    IdParent = entry.IdParent,
                    Name = Path.GetFileName(entry.Name),
                    FullName = fullname,
                    CreationTimeUtc = entry.CreationDateUTC,
                    LastWriteTimeUtc = fi.LastWriteTimeUtc,
                    Type = entry.Type,
                    Version = entry.Version,
                };
            }
            return null;
        }
        internal void ResetState()
        {
            foreach (FileData item in this.Data)
            {
                item.ResetState();
            }
        }

        /// <summary>
        /// Lazy: Data is scanned only when the result is enumerated, so the list must not change
        /// during that enumeration; the parent id is matched ignoring case.
        /// </summary>
        internal IEnumerable<FileData> GetChildren(string guid)
        {
            foreach (FileData item in Data)
            {
                if (String.Compare(item.IdParent, guid, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    yield return item;
                }
            }
        }
        internal List<string> GetAllGuids()
        {
            List<string> result = new List<string>();
            foreach (FileData item in Data)
            {
                result.Add(item.Id);
            }
            return result;
        }

        /// <summary>
        /// Matches on creation date alone, so every entry sharing that timestamp is returned,
        /// whatever its name or parent.
        /// </summary>
        internal List<FileData> FindWithFileData(FileData fileDataFormFileSystem)
        {
            List<FileData> result = new List<FileData>();
            foreach (FileData entry in Data)
            {
                if (entry.CreationDateUTC == fileDataFormFileSystem.CreationDateUTC)
                {
                    result.Add(entry);
                }
            }
            return result;
        }
        internal List<FileData> FindAll(Predicate<FileData> predicate)
        {
            return this.Data.FindAll(predicate);
        }
        /// <summary>
        /// The parent index is built from the current Data on each call.
        /// </summary>
        internal IEnumerable<FileData> GetTreeFromGuid(string guid)
        {
            var byParent = new FileDataDictionaryIdParent(Data);
           
            foreach (var entry in byParent.GetTree(guid))
            {
                yield return entry;
            }
        }

        /// <summary>
        /// A null or empty id gives null. An exact hit in the index is returned first; otherwise
        /// the list is scanned ignoring case, so "ABC" still finds an entry stored as "abc".
        /// </summary>
        internal FileData Find(string id)
        {
            using (log.GetMethodTracer(id))
            {
                if (string.IsNullOrEmpty(id))
                    return null;

                if (_dataId.ContainsKey(id))
                    return _dataId[id];

                return this.FirstOrDefault(p => String.Compare(p.Id, id, StringComparison.InvariantCultureIgnoreCase) == 0);
            }
        }
        /// <summary>
        /// Returns null both for a top-level entry and when the parent id is not in the list;
        /// either case ends the walk in GetFullName.
        /// </summary>
        internal FileData FindParent(FileData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (IsTopLevel(data))
            {
                return null;
            }

            return Find(data.IdParent);
        }

        /// <summary>
        /// si il a pas de parent comme le rootduparent
        /// </summary>
        private bool IsTopLevel(FileData data)
        {
            // An empty IdParent does not count as top level here; Find then returns null for it,
            // which also ends a parent walk.
            return data.IdParent == null || data.IdParent == this.RootId;
        }
        /// <summary>
        /// Prepends each name while walking up to the top-level ancestor. For "a.txt" whose parent
        /// "Docs" has IdParent RootId, the loop gives "a.txt", then "Docs\a.txt". With
        /// RootDirectory "C:\Sync" the result is "C:\Sync\Docs\a.txt". An unknown id leaves
        /// fullName empty and yields RootDirectory alone.
        /// </summary>
        internal string GetFullName(string id)
        {
            var current = Find(id);
            string fullName = string.Empty;

            while (current != null)
            {
                fullName = Path.Combine(current.Name, fullName);
                current = FindParent(current);
            }
            // A trailing directory separator is left only where a name ends in one; it is trimmed.
            return Path.Combine(this.RootDirectory, fullName.TrimEnd(new char[] { Path.DirectorySeparatorChar }));
        }

        IEnumerator<FileData> IEnumerable<FileData>.GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        /// <summary>
        /// The entry is removed from the list first. The index slot is dropped only while it still
        /// points to this same object, so an entry added later under the same id stays indexed. The
        /// indexer throws if the id is not in the index at all.
        /// </summary>
        internal void Remove(FileData fileData)
        {
            Data.Remove(fileData);
            if (object.ReferenceEquals(_dataId[fileData.Id], fileData))
                _dataId.Remove(fileData.Id);
        }

        /// <summary>
        /// The list keeps every added object, while the index holds only the last one added for a
        /// given id.
        /// </summary>
        internal void Add(FileData fileDataFromFileSystem)
        {
            Data.Add(fileDataFromFileSystem);
            _dataId[fileDataFromFileSystem.Id] = fileDataFromFileSystem;
        }

        internal void Clear()
        {
            Data.Clear();
            _dataId.Clear();
        }

        /// <summary>
        /// Once any path is added here, HasValidPathToSynchronize no longer loads roots from the
        /// entries.
        /// </summary>
        internal void AddRootPath(string path)
        {
            _RootDirectorys.Add(path);

        }

        /// <summary>
        /// Root paths are loaded lazily from the root entries only when none were added explicitly.
        /// A path matches a root it equals or lies below, so "C:\Sync2" does not match a root of
        /// "C:\Sync".
        /// </summary>
        internal bool HasValidPathToSynchronize(string path)
        {
            if (_RootDirectorys.Count == 0)
                AddRootInfo();

            return _RootDirectorys.Any(root => path == root || path.StartsWith(root + Path.DirectorySeparatorChar));
        }
        /// <summary>
        /// Uses each root entry's stored FullName rather than a path computed by GetFullName.
        /// </summary>
        void AddRootInfo()
        {
            foreach (var entry in this)
            {
                if (entry.IsRootEntry)
                    _RootDirectorys.Add(entry.FullName);
            }
        }
        /// <summary>
        /// Replacing the list rebuilds the index, but root paths already collected are kept.
        /// </summary>
        public void SetData(List<FileData> info)
        {
            Data = info;
        }
    }
}
