/*
 * Shows sync-state overlay icons in Windows Explorer for files under a root folder read from the
 * registry. Four COM classes share this code, and each takes the slot given by its position in
 * _SlotClasses when the shell asks for its icon. A class then claims a file only when the file
 * lies under the root and the service's state for it maps to that slot. States come from the
 * shared WCF channel in WcfClient, which is reset and retried once on failure. The root is cached
 * and reread when a lock file appears in it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

using LogicNP.EZShellExtensions;

using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Interfaces;

using Symeza.ProSystem.Trace;

namespace Symeza.Sync
{
  [ComVisible(true), Guid("C1C6AB57-2D5E-4D51-9595-777AFBC45E99")]
  public class ProomExt1 : OverlayIconExtension
  {
    /// <summary>
    /// One logger shared by all four slot classes, since the field is static on the base class.
    /// </summary>
    static readonly PTracer log = PTrace.getTracer("Symeza.Sync.IO.OverlayIcon", MethodBase.GetCurrentMethod().DeclaringType);

    public ProomExt1() : base()
    {
      IO.FileProvider.UseForExplorerExtension("ProomSyncStartInfoOverlay");
    }

    /// <summary>
    /// Values double as slot numbers, so Warning, Error and Loading take 1, 2 and 3; None (-1)
    /// matches no slot, so such files get no overlay.
    /// </summary>
    public enum IconIndex { None = -1, Ok = 0, Warning, Error, Loading }

    /// <summary>
    /// NotUpToDate and Processing both map to Loading; Unknown, NotInSyncArea and any unlisted
    /// value map to None.
    /// </summary>
    private static IconIndex TranslateStateToIcon(SynchronizationState state)
    {
      switch (state) {
      case SynchronizationState.Unknown:
        return IconIndex.None;
      case SynchronizationState.NotUpToDate:
        return IconIndex.Loading;
      case SynchronizationState.Processing:
        return IconIndex.Loading;
      case SynchronizationState.Ok:
        return IconIndex.Ok;
      case SynchronizationState.Error:
        return IconIndex.Error;
      case SynchronizationState.NotInSyncArea:
        return IconIndex.None;
      default:
        return IconIndex.None;
      }
    }


    /// <summary>
    /// Returns the slot number for a file, or -1 when it cannot be learned. A failed first query
    /// resets the shared channel and tries once more, and both inner catches differ only in log
    /// level. A second failure, or a path FileInfo rejects, ends in the outer catch with -1.
    /// </summary>
    public static int GetState(string file)
    {
      
      IconIndex iconIndex = IconIndex.None;

      try
      {
        FileInfo fileInfo = new FileInfo(file);
        try
        {
          iconIndex = WcfGetState(fileInfo);
        }
        catch (CommunicationObjectFaultedException coe)
        {
          log.Warn(coe.ToString());
          WcfClient.ResetChannel();
          iconIndex = WcfGetState(fileInfo);
        }
        catch (Exception ex)
        {
          log.Error(ex.ToString());
          WcfClient.ResetChannel();
          iconIndex = WcfGetState(fileInfo);
        }
      }
      catch (Exception retryEx)
      {
        log.Error(retryEx.ToString());
      }

      return (int)iconIndex;
    }

    /// <summary>
    /// Reconnects once if fetching the client throws. A null client, which GetServiceClientQuery
    /// returns when connecting fails, yields None; errors from the query itself pass up to
    /// GetState.
    /// </summary>
    private static IconIndex WcfGetState(FileInfo fileInfo)
    {
      IQueryService serviceClient = null;
      IconIndex result = IconIndex.None;

      try
      {
        serviceClient = WcfClient.GetServiceClientQuery();
      }
      catch (Exception e)
      {
        log.TraceException(e);
        WcfClient.ResetChannel();
        serviceClient = WcfClient.GetServiceClientQuery();
      }

      if (serviceClient != null)
      {
        string proomKey = fileInfo.GetProomKey();
        SynchronizationStateResult syncState = serviceClient.GetSynchronizationState( proomKey, fileInfo.FullName );
        result = TranslateStateToIcon(syncState.State);
      }

      return result;
    }

    /// <summary>
    /// Cached root, ending in a separator once set; null until the registry first yields a
    /// non-empty folder.
    /// </summary>
    private static string _RootDirectory = null;
    /// <summary>
    /// Set when the lock file is seen; makes the block below reread the registry and is cleared
    /// only when a different root is taken.
    /// </summary>
    private static bool _PathChanged = false;

    /// <summary>
    /// Leaves null as null and adds a separator only when missing, e.g. C:\Proom becomes C:\Proom\.
    /// </summary>
    private static string AppendSlash(string s)
    {
      if(s != null && !s.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        s += Path.DirectorySeparatorChar;
      }

      return s;
    }

    public static string GetRootDirectory()
    {

      if(!string.IsNullOrEmpty(_RootDirectory))
      {
        // This lock file marks a root folder change; seeing it forces a reread of the root from
        // the registry. Once seen, it is not looked at again until the root has been reread.
        string lockFile = Path.Combine(_RootDirectory, "_oldProomFolder.lck");
        if (!_PathChanged && File.Exists(lockFile))
        {
          _PathChanged = true;
        
          // Waits two seconds before deleting the lock file; a failed delete is ignored and the
          // reread is retried on the next call, without waiting again.
          System.Threading.Thread.Sleep(2000);

          try
          {
            log.Info(string.Format("Try to delete {0}", lockFile));
            File.Delete(lockFile);
          }
          catch
          {};

        }
      }

      // An empty registry value leaves the cache as it was, so with _PathChanged set the registry
      // is read again on every call.
      if (_RootDirectory == null || _PathChanged)
      {
        DataAccessFactory dataAccessFactory = new DataAccessFactory();
        string newRootDirectory = dataAccessFactory.GetRegistryHandler().GetRootFolder();
        log.Info(string.Format("New: {0}, RootDir: {1}", newRootDirectory, _RootDirectory));

        // On the first read the cache is null, AppendSlash keeps it null and the compare is
        // non-zero, so the new folder is taken.
        if (!string.IsNullOrEmpty(newRootDirectory))
        {
          // Compares ignoring case and a trailing separator, e.g. "D:\Proom" equals "d:\proom\".
          if (string.Compare(AppendSlash(newRootDirectory), AppendSlash(_RootDirectory), true) == 0)
          {
            log.Info("RootDir has not been changed yet");
            // _PathChanged stays set here, so each later call rereads the registry until it
            // reports a different folder.
            return _RootDirectory;
          }

          _RootDirectory = newRootDirectory;
          // The cached root always ends in a separator so the prefix test does not match a sibling
          // folder such as "D:\ProomOld".
          _RootDirectory = AppendSlash(_RootDirectory);
          _PathChanged = false;
          log.Info(string.Format("RootDir found: {0}", _RootDirectory));
        }
      }

      return _RootDirectory;
    }

    /// <summary>
    /// Slot this instance stands for; it is 0 until OnGetOverlayIconFileAndIndex sets it, so that
    /// call must come before display checks.
    /// </summary>
    private int _IconIndex;

    /// <summary>
    /// With no root known nothing is shown. Each instance runs its own GetState, so one file can be
    /// queried once per slot class the shell asks.
    /// </summary>
    protected override bool OnShouldDisplayOverlayIcon(
      string targetFile, int attributes)
    {
      string rootDirectory = GetRootDirectory();
      if (rootDirectory != null)
      {
        if (targetFile.StartsWith(rootDirectory, StringComparison.OrdinalIgnoreCase) &&
            GetState(targetFile) == _IconIndex)
        { 
          log.Warn(string.Format("ShowOverlayIcon {0} for {1}", _IconIndex, targetFile));
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// This order fixes each class's slot and has to match IconIndex.
    /// </summary>
    private static readonly Type[] _SlotClasses = { typeof(ProomExt1), typeof(ProomExt2), typeof(ProomExt3), typeof(ProomExt4) };

    protected override bool OnGetOverlayIconFileAndIndex(
      IconFileAndIndexEventArgs e)
    {
      string assemblyPath = Path.GetDirectoryName(
        Assembly.GetExecutingAssembly().Location);

      // Slot numbers must match IconIndex values: 0 Ok, 1 Warning, 2 Error, 3 Loading (transfer
      // icon).
      // Each class keeps its own slot, so the shell's repeated question gets the same answer.
      _IconIndex = Array.IndexOf(_SlotClasses, GetType());
      // A type missing from _SlotClasses gets index -1 and an empty icon file.
      switch (_IconIndex)
      {
        case 0:
          e.IconFile = Path.Combine(assemblyPath, "Icons/ok.ico");
          break;
        case 1:
          e.IconFile = Path.Combine(assemblyPath, "Icons/warning.ico");
          break;
        case 2:
          e.IconFile = Path.Combine(assemblyPath, "Icons/error.ico");
          break;
        case 3:
          e.IconFile = Path.Combine(assemblyPath, "Icons/transfer.ico");
          break;
        default:
          e.IconFile = string.Empty;
          break;
      }

      log.Info(string.Format("ProomOverlayIcon {0} loaded", _IconIndex));
      return true;
    }

    [ComRegisterFunction]
    public static void Register(Type t)
    {
      RegisterExtension(typeof(ProomExt1));
      RegisterExtension(typeof(ProomExt2));
      RegisterExtension(typeof(ProomExt3));
      RegisterExtension(typeof(ProomExt4));
    }

    [ComUnregisterFunction]
    public static void UnRegister(Type t)
    {
      UnRegisterExtension(typeof(ProomExt1));
      UnRegisterExtension(typeof(ProomExt2));
      UnRegisterExtension(typeof(ProomExt3));
      UnRegisterExtension(typeof(ProomExt4));
    }
  }
}
