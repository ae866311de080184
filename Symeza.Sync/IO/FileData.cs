using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.IO;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// One file or folder under the account's folder. The Id comes from the creation time alone,
    /// so it stays the same across renames, moves and edits.
    /// </summary>
    [Serializable]
    public class FileData
    {
        public FileData(DirectoryInfo directoryInfo) : this(directoryInfo, string.Empty, null)
        {
        }

        public FileData(FileInfo fileInfo) : this(fileInfo, string.Empty, null)
        {
        }

        public FileData(FileInfo fileInfo, string hash, string idParent) : this(FileSystemType.File, fileInfo, hash, idParent)
        {
            size = fileInfo.Length;
        }

        public FileData(DirectoryInfo directoryInfo, string hash, string idParent) : this(FileSystemType.Directory, directoryInfo, hash, idParent)
        {
        }

        FileData(FileSystemType type, FileSystemInfo info, string hash, string idParent)
        {
            Type = type;
            Name = info.Name;
            FullName = info.FullName;
            HashCode = hash;
            IdParent = idParent;
            LastWriteTimeUtc = info.LastWriteTimeUtc;
            CreationDateUTC = DirFile.GetCreationTimeUtc(type, info.FullName);
            Id = GetId(CreationDateUTC);
        }

        /// <summary>
        /// An entry of the index as the database holds it.
        /// </summary>
        internal FileData(FileSyncItem item)
        {
            Id = item.Id;
            IdParent = item.IdParent;
            Name = item.Name;
            FullName = item.Path;
            Type = item.IsFolder ? FileSystemType.Directory : FileSystemType.File;
            LastWriteTimeUtc = ParseTime(item.LastChangeUtc);
            CreationDateUTC = ParseTime(item.CreationDateUtc);
            State = (ChangeType)item.State;
            HashCode = item.HashCode;
            size = item.Size;
        }

        public string Id { get; set; }

        public string IdParent { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string HashCode { get; set; }

        public FileSystemType Type { get; }

        public long size { get; set; }

        public DateTime LastWriteTimeUtc { get; set; }

        public DateTime CreationDateUTC { get; set; }

        /// <summary>
        /// The changes seen since the engine last took them (SubmitChanges); Seed marks an entry the
        /// synchronisation wrote itself.
        /// </summary>
        public ChangeType State { get; set; }

        /// <summary>
        /// Changes with a file's content (last write time, size) and with any entry's name or
        /// parent, and with nothing else.
        /// </summary>
        public string Version
        {
            get
            {
                var text = Type == FileSystemType.File
                    ? string.Join("|", LastWriteTimeUtc.Ticks, size, IdParent, Name)
                    : string.Join("|", IdParent, Name);
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// A project space: a folder directly under the account's folder.
        /// </summary>
        public bool IsRootEntry => IdParent == FileProvider.RootId;

        public void ResetState()
        {
            State = ChangeType.None;
        }

        internal static string GetId(DateTime creationTimeUtc)
        {
            return creationTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        internal FileSyncItem ToFileSyncItem(Guid accessInfoId)
        {
            return new FileSyncItem
            {
                AccessInfoId = accessInfoId,
                Id = Id,
                IdParent = IdParent ?? string.Empty,
                Name = Name,
                IsFolder = Type == FileSystemType.Directory,
                Version = Version,
                LastChangeUtc = LastWriteTimeUtc.ToString("o", CultureInfo.InvariantCulture),
                CreationDateUtc = CreationDateUTC.ToString("o", CultureInfo.InvariantCulture),
                State = (int)State,
                HashCode = HashCode ?? string.Empty,
                Size = size,
                Path = FullName ?? string.Empty,
            };
        }

        static DateTime ParseTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}

namespace Symeza.Sync
{
    public static class FileInfoExtension
    {
        /// <summary>
        /// The id the local provider gives this file or folder (FileData.Id).
        /// </summary>
        public static string GetProomKey(this FileInfo fileInfo)
        {
            var type = Directory.Exists(fileInfo.FullName) ? FileSystemType.Directory : FileSystemType.File;
            return FileData.GetId(DirFile.GetCreationTimeUtc(type, fileInfo.FullName));
        }
    }
}
