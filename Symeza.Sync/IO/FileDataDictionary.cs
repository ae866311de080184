using System;
using System.Collections.Generic;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Entries by creation date; entries sharing a date share a list.
    /// </summary>
    internal class FileDataDictionaryDate : Dictionary<DateTime, List<FileData>>
    {
        internal FileDataDictionaryDate(List<FileData> data)
        {
            foreach (var entry in data)
            {
                List<FileData> entries;
                if (!TryGetValue(entry.CreationDateUTC, out entries))
                    this[entry.CreationDateUTC] = entries = new List<FileData>();
                entries.Add(entry);
            }
        }
    }

    /// <summary>
    /// Entries by id; of two with one id the later wins, as in FileDataList.Add.
    /// </summary>
    internal class FileDataDictionaryId : Dictionary<string, FileData>
    {
        internal FileDataDictionaryId(List<FileData> data)
        {
            foreach (var entry in data)
                this[entry.Id] = entry;
        }
    }

    /// <summary>
    /// The children of each parent id.
    /// </summary>
    internal class FileDataDictionaryIdParent : Dictionary<string, List<FileData>>
    {
        internal FileDataDictionaryIdParent(List<FileData> data)
        {
            foreach (var entry in data)
            {
                var idParent = entry.IdParent ?? string.Empty;
                List<FileData> children;
                if (!TryGetValue(idParent, out children))
                    this[idParent] = children = new List<FileData>();
                children.Add(entry);
            }
        }

        /// <summary>
        /// Every entry below the id, parents before their children.
        /// </summary>
        internal IEnumerable<FileData> GetTree(string id)
        {
            var parents = new Queue<string>();
            parents.Enqueue(id);
            while (parents.Count > 0)
            {
                List<FileData> children;
                if (!TryGetValue(parents.Dequeue(), out children))
                    continue;
                foreach (var child in children)
                {
                    yield return child;
                    parents.Enqueue(child.Id);
                }
            }
        }
    }
}
