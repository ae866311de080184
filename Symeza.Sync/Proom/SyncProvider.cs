using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Symeza.Proom.ClientApi;
using Symeza.Proom.ClientApi.Sync;
using Symeza.ProSystem.Trace;
using Symeza.Proteam.Web.Services.REST;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.Proom.LocalResources;

namespace Symeza.Sync.Proom
{
  /// <summary>
  /// The server side of the synchronisation (provider index 1). Each project space is a folder
  /// directly under the root, its id the project space's id; the space's root folder on the
  /// server is that node, so items in it name the space as their parent. Items and their
  /// versions are kept in syncitems: Version goes up with every content change, rename or move
  /// seen on the server.
  /// </summary>
  public class SyncProvider : IDataProvider, IProomService
  {
    /// <summary>
    /// The parent of the project space nodes.
    /// </summary>
    internal static readonly Guid RootId = Guid.Empty;

    private static readonly PTracer log = PTrace.getTracer("Symeza.Sync.Proom", typeof(SyncProvider));

    private readonly SyncSettings _SyncSettings;
    private readonly IProomSyncDataService _ProomSyncDataService;
    private readonly ConnectionSettings _ConnectionSettings;
    private ISynchronizer _Synchronizer;
    private List<ProjectSpaceInfoWithClient> _Rooms;
    private MethodResultState _LastState;

    public SyncProvider(string name, SyncSettings syncSettings, IProomSyncDataService proomSyncDataService)
    {
      _SyncSettings = syncSettings;
      _ProomSyncDataService = proomSyncDataService;
      _ConnectionSettings = new ConnectionSettings { Url = syncSettings.Uri, Login = syncSettings.UserName, Password = syncSettings.Password, Locale = syncSettings.Locale };
    }

    public ProviderType Type => ProviderType.RemoteFilesystem;

    public string UserId
    {
      get { return ProomConnection.Create(_ConnectionSettings).Member?.LoginName ?? _SyncSettings.UserName; }
    }

    /// <summary>
    /// True when the server, the user or the set of synchronised project spaces differs from
    /// what the account's items were read with.
    /// </summary>
    public bool ConfigurationChanged
    {
      get
      {
        var stored = _ProomSyncDataService.GetValue(ConfigurationKey);
        return stored != null && stored != ConfigurationValue();
      }
    }

    /// <summary>
    /// Logs in; an incompatible server throws InvalidOperationException.
    /// </summary>
    public void Init()
    {
      ProomConnection.Create(_ConnectionSettings);
      if (_ProomSyncDataService.GetValue(ConfigurationKey) == null)
      {
        _ProomSyncDataService.SaveValue(ConfigurationKey, ConfigurationValue());
      }
    }

    public void SetSynchronizerInterface(ISynchronizer synchronizer)
    {
      _Synchronizer = synchronizer;
    }

    public void SetCulture(CultureInfo culture)
    {
      Messages.Culture = culture;
    }

    /// <summary>
    /// The server sends no change notices, so there is nothing to trigger a refresh with.
    /// </summary>
    public void SetCallbackToConfigurator(ISynchronizerTrigger trigger)
    {
    }

    public bool CanReset(out string message)
    {
      message = string.Empty;
      return true;
    }

    /// <summary>
    /// Forgets the account's items and takes the current configuration as the one they are read with.
    /// </summary>
    public bool Reset(out string message)
    {
      message = string.Empty;
      var ids = _ProomSyncDataService.GetSyncItems(_SyncSettings.AccessInfoId).Select(x => x.Id).ToList();
      _ProomSyncDataService.DeleteSyncItems(ids, _SyncSettings.AccessInfoId, null);
      _ProomSyncDataService.SaveValue(ConfigurationKey, ConfigurationValue());
      return true;
    }

    public string GetRootId()
    {
      return RootId.ToString();
    }

    /// <summary>
    /// Reads the synchronised project spaces' items, compares them with the stored ones, saves the
    /// differences and notifies every item. A server that cannot be reached gives NetworkException,
    /// a refused login ProomAccessError.
    /// </summary>
    public RefreshStateResult RefreshState(Func<bool> isStopRequested)
    {
      using (var tm = log.GetMethodTracer())
      {
        try
        {
          _Rooms = Call(c => c.GetProjectSpaces(out _, null))?.ToList();
          if (_Rooms == null)
          {
            return Failed();
          }
          var stored = FileSyncInformation.Load(_ProomSyncDataService, _SyncSettings.AccessInfoId);
          var storedById = stored.ToDictionary(x => x.ItemId);
          var decider = new SynchronisationDecider();
          var seen = new List<FileSyncInformation>();
          var changed = new List<FileSyncInformation>();
          foreach (var room in _Rooms.Where(r => IsSynchronized(r.Id)))
          {
            if (isStopRequested())
            {
              return new RefreshStateResult { Successful = false, Message = string.Empty };
            }
            var items = Call(c => c.GetSyncItems(room.Id));
            if (items == null)
            {
              return Failed();
            }
            foreach (var item in items.Select(FromServer))
            {
              FileSyncInformation dbItem;
              storedById.TryGetValue(item.ItemId, out dbItem);
              if (decider.Decide(item, dbItem))
              {
                changed.Add(item);
              }
              seen.Add(item);
            }
          }
          stored.Update(changed, seen, _SyncSettings.AccessInfoId);
          tm.Trace("items", seen.Count, "changed", changed.Count);
          var notified = _Synchronizer.NotifyItems(seen.Select(x => (INotifyData)new NotifyData(x)).ToList());
          return new RefreshStateResult { Successful = notified, Message = string.Empty };
        }
        // ProomConnection's answer to a server that does not accept this client.
        catch (InvalidOperationException e)
        {
          tm.TraceException(e);
          return new RefreshStateResult { Successful = false, Message = e.Message, ErrorFlag = ResultError.ProomAccessError };
        }
      }
    }

    /// <summary>
    /// Every refresh reads whole project spaces, so there is nothing to re-read here.
    /// </summary>
    public void RefreshInformation(string id)
    {
    }

    /// <summary>
    /// The item as the server has it now, with the version the next refresh reports for it; null
    /// when it is gone or outside the synchronised project spaces.
    /// </summary>
    public IFileMetadata GetInformation(string id)
    {
      Guid itemId;
      if (!Guid.TryParse(id, out itemId))
      {
        return null;
      }
      var dbItem = FileSyncInformation.Load(_ProomSyncDataService, itemId, _SyncSettings.AccessInfoId);
      if (dbItem == null)
      {
        return null;
      }
      var item = Current(itemId, dbItem);
      return item == null ? null : new FileMetaData(item);
    }

    public IFileOperationResult FileOperation(IFileOperationData data)
    {
      using (var tm = log.GetMethodTracer(data))
      {
        var id = ServerId(data.Id);
        var parent = ServerId(data.IdParent);
        var itemId = id;
        Status status;
        switch (data.Action)
        {
          case ChangeType.Create:
            if (data.Type == FileSystemType.Directory)
            {
              var folder = Call(c => c.CreateFolder(parent, data.Name));
              status = folder.Status;
              itemId = folder.ItemId;
            }
            else
            {
              var file = Upload(data, parent, null);
              status = file.Status;
              itemId = file.ItemId;
            }
            break;
          case ChangeType.Content:
            status = Upload(data, parent, id).Status;
            break;
          case ChangeType.Rename:
            status = Call(c => c.Move(id, parent, data.Name)).Status;
            break;
          case ChangeType.MoveAndModify:
            status = Call(c => c.Move(id, parent, data.Name)).Status;
            if (status.StatusCode == StatusCodes.OK)
            {
              status = Upload(data, parent, id).Status;
            }
            break;
          case ChangeType.Delete:
            status = Call(c => c.Delete(id)).Status;
            break;
          default:
            throw new ArgumentException("Unknown action " + data.Action);
        }
        tm.Trace(status.StatusCode, status.StatusMessage);
        if (status.StatusCode != StatusCodes.OK)
        {
          return Failed(data, status);
        }
        if (data.Action == ChangeType.Delete)
        {
          _ProomSyncDataService.DeleteSyncItem(Guid.Parse(data.Id), _SyncSettings.AccessInfoId);
          return new FileOperationResult { State = Result.OK, Id = data.Id };
        }

        // The new state is stored as seen, so the next refresh reports it unchanged.
        var result = new FileOperationResult { State = Result.OK, Id = data.Id, NewId = itemId.ToString() };
        var item = Current(itemId, null);
        if (item != null)
        {
          item.ChangeType = ChangeType.None;
          item.Save(_ProomSyncDataService, _SyncSettings.AccessInfoId, null);
          result.NewId = item.ItemId.ToString();
          result.NewVersion = item.Version.ToString();
        }
        return result;
      }
    }

    /// <summary>
    /// Opens a file's content on the server for reading.
    /// </summary>
    public FileOpenResult Open(string id)
    {
      var stream = Call(c => c.Download(ServerId(id)));
      if (stream == null)
      {
        return new FileOpenResult { Exception = new IOException(_LastState.StatusMessage) };
      }
      return new FileOpenResult { Stream = stream };
    }

    public void SubmitChanges(string id)
    {
      Guid itemId;
      if (Guid.TryParse(id, out itemId))
      {
        _ProomSyncDataService.UpdateSyncItemChangeState(itemId, _SyncSettings.AccessInfoId, (int)ChangeType.None);
      }
    }

    public void SynchronisationFinishForItem(IFileMetadata metadata)
    {
    }

    /// <summary>
    /// A file over the account's size limit is not synchronised; a change sent to the server
    /// needs the stored item's right for it.
    /// </summary>
    public bool CanSynchronize(SynchronizeDirection direction, ISyncStateEntry own, ISyncStateEntry other)
    {
      var source = direction == SynchronizeDirection.Provider1ToProvider2 ? other : own;
      if (!IsSizeAllowed(source.Size))
      {
        return false;
      }
      Guid id;
      if (direction != SynchronizeDirection.Provider1ToProvider2 || !Guid.TryParse(own.Id, out id))
      {
        return true;
      }
      var item = FileSyncInformation.Load(_ProomSyncDataService, id, _SyncSettings.AccessInfoId);
      if (item == null)
      {
        return true;
      }
      var allowed = ((IFileMetadata)new FileMetaData(item)).OperationAllowed;
      if (other.Version == Synchronizer.C_DELETED)
      {
        return (allowed & Sync.FileOperation.Delete) != Sync.FileOperation.None;
      }
      if (other.Name != own.Name && (allowed & Sync.FileOperation.Rename) == Sync.FileOperation.None)
      {
        return false;
      }
      return !item.IsReadOnly;
    }

    /// <summary>
    /// Only project spaces the account synchronises and that are not locked.
    /// </summary>
    public bool CanSynchronizeRoot(ISyncStateEntry entry)
    {
      Guid id;
      return Guid.TryParse(entry.Id, out id) && IsSynchronized(id);
    }

    /// <summary>
    /// path starts with the project space's folder name, e.g. "Plans\Drafts\".
    /// </summary>
    public bool CanSynchronizeFile(string path, long size)
    {
      var folder = (path ?? string.Empty).Split('\\', '/').FirstOrDefault(p => p.Length > 0);
      var choice = Choices.FirstOrDefault(p => string.Equals(p.MappedName, folder, StringComparison.OrdinalIgnoreCase))
        ?? Choices.FirstOrDefault(p => string.Equals(p.Name, folder, StringComparison.OrdinalIgnoreCase));
      return IsSizeAllowed(size) && choice != null && IsSynchronized(choice.Id);
    }

    public string CreateNameForRootElement(string name)
    {
      return name;
    }

    /// <summary>
    /// Stores the local folder name of a project space.
    /// </summary>
    public void SetNewNameForRootElement(string id, string name)
    {
      _ProomSyncDataService.UpdateProjectSpaceMappedName(id, name);
    }

    public void SetSynchronizingFlag(bool synchronizing)
    {
    }

    public IEnumerable<ProjectSpaceData> GetProjectInformation()
    {
      var error = string.Empty;
      var spaces = Call(c => ProjectSpace.Load(_SyncSettings, c, null, out error));
      if (!string.IsNullOrEmpty(error))
      {
        log.Warn("GetProjectInformation", error);
      }
      return spaces;
    }

    public FileLinkResult GetFileLink(string id)
    {
      var link = Call(c => c.GetFileLink(ServerId(id)));
      if (link == null)
      {
        return new FileLinkResult { ErrorMessage = _LastState.StatusMessage };
      }
      return new FileLinkResult { Link = link.Url };
    }

    public void Dispose()
    {
      ProomConnection.Close(_ConnectionSettings);
    }

    private string ConfigurationKey => "SyncProvider." + _SyncSettings.AccessInfoId;

    private string ConfigurationValue()
    {
      var rooms = Choices.Where(p => p.Synchronize).Select(p => p.Id.ToString()).OrderBy(p => p);
      return string.Join("|", new[] { _SyncSettings.Uri, _SyncSettings.UserName }.Concat(rooms));
    }

    /// <summary>
    /// The account's choices per project space; QueryService builds settings without them.
    /// </summary>
    private IReadOnlyCollection<DataAccess.Models.ProjectSpace> Choices
    {
      get { return _SyncSettings.ProjectSpaces ?? _ProomSyncDataService.GetProjectSpaces(_SyncSettings.AccessInfoId); }
    }

    /// <summary>
    /// The project spaces as the last refresh read them, read now when there was none.
    /// </summary>
    private List<ProjectSpaceInfoWithClient> Rooms
    {
      get
      {
        if (_Rooms == null)
        {
          _Rooms = Call(c => c.GetProjectSpaces(out _, null))?.ToList();
        }
        return _Rooms ?? new List<ProjectSpaceInfoWithClient>();
      }
    }

    private bool IsSynchronized(Guid roomId)
    {
      return Rooms.Any(r => r.Id == roomId && !r.IsLocked) && Choices.Any(p => p.Id == roomId && p.Synchronize);
    }

    private bool IsSizeAllowed(long size)
    {
      return !_SyncSettings.MaxFileSize.HasValue || size <= _SyncSettings.MaxFileSize.Value * 1024L * 1024L;
    }

    private T Call<T>(Func<Connection, T> call)
    {
      return ProomConnection.Call(_ConnectionSettings, call, out _LastState);
    }

    private RefreshStateResult Failed()
    {
      log.Warn("RefreshState", _LastState.Trace());
      var refused = _LastState.HttpStatus == 401 || _LastState.HttpStatus == 403;
      return new RefreshStateResult { Successful = false, Message = _LastState.StatusMessage, ErrorFlag = refused ? ResultError.ProomAccessError : ResultError.NetworkException };
    }

    /// <summary>
    /// The server's status as ResultError, by name where both have it.
    /// </summary>
    private static IFileOperationResult Failed(IFileOperationData data, Status status)
    {
      status.CheckMessage();
      ResultError error;
      if (!Enum.TryParse(status.StatusCode.ToString(), out error))
      {
        error = status.StatusCode == StatusCodes.MissingRights ? ResultError.Authorisation
          : status.StatusCode == StatusCodes.UploadIsCancelled ? ResultError.CancelByUser
          : ResultError.Unknown;
      }
      return new FileOperationResult
      {
        State = error == ResultError.CancelByUser ? Result.Cancel : Result.Failed,
        AdvancedState = error,
        Id = data.Id,
        Exception = new InvalidOperationException(status.StatusMessage)
      };
    }

    /// <summary>
    /// The server's id of an item: a project space node stands for the space's root folder.
    /// </summary>
    private Guid ServerId(string id)
    {
      Guid itemId;
      if (!Guid.TryParse(id, out itemId))
      {
        return Guid.Empty;
      }
      var room = Rooms.FirstOrDefault(r => r.Id == itemId);
      return room == null ? itemId : room.ItemId;
    }

    /// <summary>
    /// A server item as this provider names it: a space's root folder becomes the space's node.
    /// </summary>
    private FileSyncInformation FromServer(FileSyncItem serverItem)
    {
      var item = new FileSyncInformation(serverItem);
      var room = Rooms.FirstOrDefault(r => r.ItemId == serverItem.ItemId);
      if (room != null)
      {
        item.ItemId = room.Id;
        item.ParentId = RootId;
        item.Name = room.Name;
        return item;
      }
      room = Rooms.FirstOrDefault(r => r.ItemId == serverItem.ParentId);
      if (room != null)
      {
        item.ParentId = room.Id;
      }
      return item;
    }

    /// <summary>
    /// The item as the server has it now, compared with dbItem (the stored row is read when null);
    /// null when the server no longer has it. Other failures throw IOException.
    /// </summary>
    private FileSyncInformation Current(Guid id, FileSyncInformation dbItem)
    {
      var serverItem = Call(c => c.GetSyncItem(ServerId(id.ToString())));
      if (serverItem == null)
      {
        if (_LastState.HttpStatus == 404)
        {
          return null;
        }
        throw new IOException(_LastState.Trace());
      }
      var item = FromServer(serverItem);
      new SynchronisationDecider().Decide(item, dbItem ?? FileSyncInformation.Load(_ProomSyncDataService, item.ItemId, _SyncSettings.AccessInfoId));
      return item;
    }

    /// <summary>
    /// Sends the source's content as a new file in parent, or as a new version of existingId;
    /// the engine's progress callback can cancel it.
    /// </summary>
    private FileUploadInfo Upload(IFileOperationData data, Guid parent, Guid? existingId)
    {
      return Call(c =>
      {
        using (var source = data.Open())
        {
          if (source == null || source.Stream == null)
          {
            throw new IOException("The source of " + data.Name + " cannot be read.", source?.Exception);
          }
          var size = source.Stream.CanSeek ? source.Stream.Length : data.Size;
          var state = new FileOperationState { FileId = data.Id, Name = data.Name, Size = size, Upload = true, TimeStampStart = DateTime.Now };
          return c.Upload(parent, data.Name, existingId, source.Stream, size, n =>
          {
            state.CountTransferedBytes = n;
            data.InfoOperationState?.Invoke(state);
          }, state.IsCancelled);
        }
      });
    }
  }
}
