/*
 * Presents one FileSyncInformation as IFileMetadata. If null is passed, a dummy record is used
 * instead, so no getter ever reads a null. Ids and version are given as strings and times are
 * passed through. The entry is a Directory for a project room or a folder, otherwise a File.
 * Allowed operations are built by OR-ing FileOperation flags from the item's permission booleans.
 * Name is copied once in the constructor and can then be set separately. ToString still prints the
 * wrapped record's name.
 */
using System;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Proom.LocalResources;
using Symeza.Sync.Proom;

namespace Symeza.Sync.Proom
{
  internal class FileMetaData : IFileMetadata
  {
    FileSyncInformation _SyncInformation;
    private string _Name;

    internal FileMetaData(FileSyncInformation syncInfo)
    {
      if( syncInfo != null ) 
        _SyncInformation = syncInfo;
      else
      {
        _SyncInformation = FileSyncInformation.CreateDummy();
      }

      // Later changes to the record's Name do not reach this copy, and setting this Name does not
      // change the record.
      Name = _SyncInformation.Name;
    }

    string IFileMetadata.Id
    {
      get { return _SyncInformation.ItemId.ToString(); }
    }


    string IFileMetadata.Version
    {
      get { return _SyncInformation.Version.ToString(); }
    }

    string IFileMetadata.IdParent
    {
      get { return _SyncInformation.ParentId.ToString(); }
    }

    public string Name
    {
      get { return _Name; }
      set { _Name = value; }
    }

    DateTime IFileMetadata.CreationTimeUtc
    {
      get { return _SyncInformation.Created; }
    }

    DateTime IFileMetadata.LastWriteTimeUtc
    {
      get { return _SyncInformation.Modified; }
    }

    /// <summary>
    /// Gets the type of the FIleMetaData info.
    /// </summary>
    /// <value>The type.</value>
    public FileSystemType Type
    {
      get
      {
        // A project room counts as a directory even when IsFolder is false.
        if (_SyncInformation.IsProjectRoom() || _SyncInformation.IsFolder)
        {
          return FileSystemType.Directory;
        }
        else
        {
          return FileSystemType.File;
        }
      }
    }

    FileOperation IFileMetadata.OperationAllowed
    {
      get
      {
        // Flags are OR-ed together. For example, a file with only CanRename and CanDelete yields
        // Rename | Delete.
        FileOperation rtn = FileOperation.None;

        switch (this.Type)
        {
          case FileSystemType.File:
          {
            // For files, CanMove grants Write.
            if (_SyncInformation.CanMove)
              rtn |= FileOperation.Write;
            if (_SyncInformation.CanRename)
              rtn |= FileOperation.Rename;
            if (_SyncInformation.CanDelete)
              rtn |= FileOperation.Delete;
            break;
          }
        
          case FileSystemType.Directory:
          {
            // Directories never get Write, but they can get CreateFile and CreateDirectory.
            if (_SyncInformation.CanRename)
              rtn |= FileOperation.Rename;
            if (_SyncInformation.CanDelete)
              rtn |= FileOperation.Delete;
            if (_SyncInformation.CanCreateFile)
              rtn |= FileOperation.CreateFile;
            if (_SyncInformation.CanCreateSubFolder)
              rtn |= FileOperation.CreateDirectory;
            break;
          }

          default:
          {
            rtn = FileOperation.None;
            break;
          }
      }

        return rtn;
      }
    }

    public override string ToString()
    {
      return
        String.Format(
          "{0} {1}",
          this._SyncInformation.Name,
          ((IFileMetadata)this).OperationAllowed);
    }
  }
}
