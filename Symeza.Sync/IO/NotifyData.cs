/*
 * Copies the fields of a FileData into a read-only object describing one item's change. The
 * entry's state becomes Change, a directory type sets IsFolder, and a null parent id becomes an
 * empty string. The values are taken once at construction, so later changes to the FileData do not
 * show here.
 */
using System;

namespace Symeza.Sync.IO
{
    class NotifyData : INotifyData
    {
   
        public NotifyData(FileData fileData)
        {
            Id = fileData.Id;
            IdParent = fileData.IdParent ?? string.Empty;
            Version = fileData.Version;
            Name = fileData.Name;
            Change = fileData.State;
            IsFolder = fileData.Type == FileSystemType.Directory;
            Size = fileData.size;
        }
        public string Id
        {
            get;
        }
        public bool IsFolder
        {
            get;
        }

        public string Name
        {
            get;
        }

        public string IdParent
        {
            get;
        }

        public long Size
        {
            get;
        }
        public string Version
        {
            get;
        }
        public ChangeType Change
        {
            get;
        }
        public override string ToString()
        {
            return string.Format("{0} Version: {1} AccessInfoId: {2} ParentId: {3} {4}",
                Name,
                Version,
                Id,
                IdParent,
                Change
                );
        }

    }
}
