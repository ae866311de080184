/*
 * Extends the server's FileSyncItem with local sync state: Version, ChangeType, RestApiError and
 * whether a database row already exists. Instances built from a server item start as not stored.
 * Instances built from a stored SyncItem are marked as stored. Save maps the instance back to a
 * SyncItem and inserts or updates it through IProomSyncDataService. The static Load methods read
 * rows back by id, by parent or for a whole access info. SetState records local changes by
 * combining ChangeType flags and raising Version. RightsAreChanged compares the instance with its
 * stored copy.
 */
using System;
using System.Linq;
using System.Data;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Proom.LocalResources;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.Proom
{
  public class FileSyncInformation : Proteam.Web.Services.REST.FileSyncItem
  {
    /// <summary>
    /// Save sets this to true after an insert, so a single instance inserts at most once and
    /// afterwards only updates.
    /// </summary>
    bool _ExistsInDatabase = false;
    private const string C_SELECT = "SELECT u_id, u_parentid, b_isfolder, c_name, i_length, d_createon, d_modifiedon, b_candelete, b_canrename, b_isreadonly, b_cancreatefile, b_canmove, b_cancreatefolder, i_changestate, c_proomversion, i_version, i_restapierror FROM syncitems";
    private const string C_DELETE = "delete from syncitems";
    private const string C_SQL_INSERT = "INSERT INTO syncitems(u_id, u_parentid, b_isfolder, c_name, i_length, d_createon, d_modifiedon, b_candelete, b_isreadonly, b_cancreatefile, b_canmove, b_cancreatefolder, i_changestate, i_version, b_canrename, b_stateisunknown,c_proomversion, i_restapierror) VALUES(@u_id, @u_parentid, @b_isfolder, @c_name, @i_length, @d_createon, @d_modifiedon, @b_candelete, @b_isreadonly, @b_cancreatefile, @b_canmove, @b_cancreatefolder, @i_changestate, @i_version, @b_canrename, 'false', @c_proomversion, @i_restapierror)";

    private const string C_SQL_UPDATE = "UPDATE syncitems set u_parentid=@u_parentid, b_isfolder=@b_isfolder, c_name=@c_name, i_length=@i_length, d_createon=@d_createon, d_modifiedon=@d_modifiedon, b_candelete=@b_candelete, b_isreadonly=@b_isreadonly, b_cancreatefile=@b_cancreatefile, b_canmove=@b_canmove, b_cancreatefolder=@b_cancreatefolder, i_changestate=@i_changestate, i_version=@i_version, b_canrename=@b_canrename, b_stateisunknown='false', c_proomversion=@c_proomversion, i_restapierror=@i_restapierror WHERE u_id=@u_id";

    internal const string C_SQL_MARKASUNKNOWN = "delete from syncitems WHERE u_id=@u_id";

    public FileSyncInformation() { }

    internal bool ExistsInDatabase { get { return _ExistsInDatabase; } set { _ExistsInDatabase = value; } }

    /// <summary>
    /// Raised by one on each handled SetState call, and stored with the row.
    /// </summary>
    internal int Version { get; set; }

    /// <summary>
    /// A copy of an item as the server lists it; Version and ChangeType are set by the decider.
    /// </summary>
    internal FileSyncInformation(Proteam.Web.Services.REST.FileSyncItem item)
    {
      // _ExistsInDatabase stays false, so the first Save on this instance inserts a new row.
      ItemId = item.ItemId;
      ParentId = item.ParentId;
      IsFolder = item.IsFolder;
      Name = item.Name;
      Bytes = item.Bytes;
      Created = item.Created;
      Modified = item.Modified;
      CanDelete = item.CanDelete;
      CanRename = item.CanRename;
      CanMove = item.CanMove;
      CanCreateFile = item.CanCreateFile;
      CanCreateSubFolder = item.CanCreateSubFolder;
      CanRead = item.CanRead;
      IsReadOnly = item.IsReadOnly;
      VersionNumber = item.VersionNumber;
      FileVersionId = item.FileVersionId;
    }

    public FileSyncInformation(Symeza.Sync.DataAccess.Models.SyncItem syncItem)
    {
      ItemId = syncItem.Id;
      ParentId = syncItem.ParentId;
      IsFolder = syncItem.IsFolder;
      Name = syncItem.Name;
      Bytes = syncItem.Length;
      Created = syncItem.CreateOn;
      Modified = syncItem.ModifiedOn;
      CanDelete = syncItem.CanDelete;
      CanRename = syncItem.CanRename;
      IsReadOnly = syncItem.IsReadonly;
      CanCreateFile = syncItem.CanCreateFile;
      CanMove = syncItem.CanMove;
      CanCreateSubFolder = syncItem.CanCreateFolder;
      // Stored ints are cast back to enums. They round-trip only because Save writes the same
      // enums as (int).
      ChangeType = (ChangeType)syncItem.ChangeState;
      Version = syncItem.Version;
      FileVersionId = syncItem.ProomVersion;
      // The item came from the database, so Save will update its row instead of inserting it.
      _ExistsInDatabase = true;
      this.RestApiError = (RestApiErrorCall)syncItem.RestApiError;
    }

    /// <summary>
    /// Inserts when the item is not in the database yet, otherwise updates.
    /// </summary>
    public bool Save(IProomSyncDataService proomSyncDataService, Guid accessInfoId, IDbConnection connection)
    {
      // The row is tied to the given access info. Length comes from the private Length property,
      // which equals Bytes.
      var si = new Symeza.Sync.DataAccess.Models.SyncItem
      {
        Id = ItemId,
        ParentId = ParentId,
        IsFolder = IsFolder,
        Name = Name,
        Length = Length,
        CreateOn = Created,
        ModifiedOn = Modified,
        CanDelete = CanDelete,
        IsReadonly = IsReadOnly,
        CanCreateFile = CanCreateFile,
        CanMove = CanMove,
        CanCreateFolder = CanCreateSubFolder,
        ChangeState = (int)ChangeType,
        Version = Version,
        CanRename = CanRename,
        ProomVersion = FileVersionId,
        RestApiError = (int)RestApiError,
        AccessInfoId = accessInfoId
      };

      if (!_ExistsInDatabase)
      {
        proomSyncDataService.InsertSyncItem(si, connection);
        _ExistsInDatabase = true;
      }
      else
        proomSyncDataService.UpdateSyncItem(si, connection);

      // The result is true on every path that returns.
      return true;
    }

    private long Length => Bytes;

    internal static FileSyncInformation Load(IProomSyncDataService proomSyncDataService, Guid id, Guid accessInfoId, IDbConnection connection = null)
    {
      // The connection may be null and is passed to the service unchanged; null is returned when
      // no item matches.
      var result = proomSyncDataService.GetSyncItemById(id, accessInfoId, connection);
      if (result is null)
        return null;
      return new FileSyncInformation(result);
    }

    internal static FileSyncInformations Load(IProomSyncDataService proomSyncDataService, Guid accessInfoId, Guid? parentId = null)
    {
      // Without parentId every item of the access info is loaded; with it, only the items having
      // that parent id.
      var items =
        parentId.HasValue
          ? proomSyncDataService.GetSyncItemsByParentId(parentId.Value, accessInfoId)
          : proomSyncDataService.GetSyncItems(accessInfoId);
      var result = new FileSyncInformations(proomSyncDataService);
      foreach (var item in items)
      {
        var syncinfo = new FileSyncInformation(item);
        result.Add(syncinfo);
      }
      return result;
    }

    internal void SetState(ChangeType changeType)
    {
      // Values other than the four below leave ChangeType and Version unchanged. For example, with
      // ChangeType Content and Version 3, SetState(Rename) gives Content | Rename and Version 4.
      switch (changeType)
      {
        // Rename and Content are OR-ed into the current flags, but a pending Create is left as it
        // is, so an item created locally still uploads as a create.
        case ChangeType.Rename:
          if (ChangeType != ChangeType.Create)
            ChangeType = ChangeType | changeType;
          Version++;
          break;
        // A Create that follows a Rename becomes Content, so an item already renamed is not
        // treated as new.
        case ChangeType.Create:
          if (ChangeType == ChangeType.Rename)
            ChangeType = ChangeType.Content;
          else
            ChangeType = changeType;
          Version++;
          break;
        // Handled like Rename: OR-ed in unless a Create is pending, and Version is raised either
        // way.
        case ChangeType.Content:
          if (ChangeType != ChangeType.Create)
            ChangeType = ChangeType | changeType;
          Version++;
          break;
        // Delete is OR-ed in even on a pending Create: the delete wins, nothing is uploaded.
        case ChangeType.Delete:
          ChangeType = ChangeType | ChangeType.Delete;
          Version++;
          break;
      }
    }

    public override string ToString()
    {
      return String.Format("AccessInfoId: {0}/{4} Vers: {1} Name {2} Folder: {3}", this.ItemId, this.Version, this.Name, this.IsFolder, this.ParentId);
    }

    public ChangeType ChangeType { get; set; }

    /// <summary>
    /// A project space's node, directly under the provider's root.
    /// </summary>
    internal bool IsProjectRoom()
    {
      return ParentId == SyncProvider.RootId;
    }


    internal static FileSyncInformation CreateDummy()
    {
      // FileMetaData falls back to this when it is given null, so its getters always have a record
      // to read.
      return new FileSyncInformation { Bytes = -1, ItemId = Guid.Empty, Name = "DUMMY - NOT REAL", ParentId = Guid.Empty, Version = -1 };
    }

    internal bool RightsAreChanged(FileSyncInformation dbItem)
    {
      // Only rights that were gained count. If the stored CanDelete is false and this one is true,
      // the result is true; the reverse gives false. Leaving read-only also counts, and a null
      // dbItem gives false.
      if( dbItem != null )
      {
        if (dbItem.IsReadOnly && !this.IsReadOnly)
          return true;
        if (!dbItem.CanRename && this.CanRename)
          return true;
        if (!dbItem.CanDelete && this.CanDelete)
          return true;
        if (!dbItem.CanMove && this.CanMove)
          return true;
        if (!dbItem.CanCreateFile && this.CanCreateFile)
          return true;
        if (!dbItem.CanCreateSubFolder && this.CanCreateSubFolder)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Only SetErrorState and the SyncItem constructor set this. Save stores it as an int.
    /// </summary>
    public RestApiErrorCall RestApiError { get; private set; }

    internal void SetErrorState(RestApiErrorCall error)
    {
      RestApiError = error;
    }
  }
}
