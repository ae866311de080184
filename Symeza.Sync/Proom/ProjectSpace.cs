/*
 * Builds ProjectSpaceData lists. One overload copies the spaces saved in the settings. The other
 * asks the server connection for its spaces and then fills in the user's saved choices. Server
 * entries start with Synchronize false, an empty MappedName and Found true. Each entry then takes
 * Synchronize and MappedName from the saved entry with the same Id, if there is one. Errors come
 * back through the out parameter, never as exceptions, with an empty list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Symeza.ProSystem.Trace;
using Symeza.Proteam.Web.Services.REST;
using Symeza.Sync.Proom.LocalResources;

namespace Symeza.Sync.Proom
{
  public static class ProjectSpace
  {
    private static readonly PTracer log = PTrace.getTracer("Symeza.Sync.Proom", typeof(ProjectSpace));
    internal static PTracer GetTracer()
    {
      return log;
    }
    public static IEnumerable<ProjectSpaceData> Load(SyncSettings syncSettings) 
    {
      // QueryService builds its settings without project spaces.
      return
        (syncSettings.ProjectSpaces ?? new Symeza.Sync.DataAccess.Models.ProjectSpace[0])
          .Select(
            x => new ProjectSpaceData(x.Id, x.Synchronize, x.Name, x.MappedName, x.Locked, x.Found, x.Length, x.ClientName, x.ClientId)
          ).ToList();
    }

    /// <summary>
    /// Merges the server's project spaces with the saved choices: the passed list wins, otherwise
    /// the settings are used. On a server error or an exception the list is empty and the error
    /// text tells why.
    /// </summary>
    public static IEnumerable<ProjectSpaceData> Load(SyncSettings syncSettings, Symeza.Proom.ClientApi.Connection proomConnection, IReadOnlyCollection<Symeza.Sync.DataAccess.Models.ProjectSpace> projectSpaces, out string error)
    {
      using (var tm = log.GetMethodTracer())
      {
        error = string.Empty;
        try
        {
          // The error state is cleared first so that HasError below reflects only the
          // GetProjectSpaces call.
          proomConnection.LastMethodResultState.ClearError();
          // The out value is discarded and the progress callback does nothing.
          var projectSpaceList = proomConnection.GetProjectSpaces(out _, p => { });
          var items = new List<ProjectSpaceData>();
          if (proomConnection.LastMethodResultState.HasError())
          {
            tm.Trace(proomConnection.LastMethodResultState.Trace());
            error = proomConnection.LastMethodResultState.StatusMessage;
            return items;
          }

          foreach (var p in projectSpaceList)
          {
            var item = new ProjectSpaceData(p.Id, false, p.Name, string.Empty, p.IsLocked, true, p.Length, p.ClientName, p.ClientId);
            items.Add(item);
          }

          // A non-null list is used even when empty, and the settings are then not read, so
          // unmatched spaces keep Synchronize false.
          if (projectSpaces != null)
          {
            items.ToList().ForEach(x =>
            {
              var psFound = projectSpaces.FirstOrDefault(p => p.Id == x.Id);
              if (psFound != null)
              {
                x.Synchronize = psFound.Synchronize;
                x.MappedName = psFound.MappedName;
              }
            });
          }
          else 
          {
            var projectSpacesFromDatabase = Load(syncSettings).ToList();
            foreach (var loadedelement in items)
            {
              var psFound = projectSpacesFromDatabase.FirstOrDefault(p => p.Id == loadedelement.Id);
              if (psFound != null)
              {
                loadedelement.Synchronize = psFound.Synchronize;
                loadedelement.MappedName = psFound.MappedName;
                // A matched saved entry is removed, so it can fill only one server entry. A second
                // server entry with the same Id stays unmatched.
                projectSpacesFromDatabase.Remove(psFound);
              }
            }
          }

          tm.TraceEnd(items.Count);
          return items;
        }
        catch (System.Exception ex)
        {
          log.TraceException(ex);
          error = ex.Message;
        }

        // Reached only after an exception, with error holding the exception message.
        tm.TraceEnd("No projectsapces found");
        return new List<ProjectSpaceData>();
      }
    }

  }
}
