using System;
using System.Collections.Generic;
using System.Linq;
using Symeza.Proom.ClientApi;
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Sync.Proom
{
  /// <summary>
  /// What the configurator asks the server (its IProomApiService).
  /// </summary>
  public class ProomApiService
  {
    /// <summary>
    /// The project spaces the account sees; the password is given in plain text. Throws when the
    /// server cannot be reached or refuses the login.
    /// </summary>
    public IReadOnlyCollection<ProjectSpaceInfoWithClient> GetProjectSpaces(Symeza.Sync.DataAccess.Models.AccessInfo accessInfo, out Guid memberId)
    {
      var settings = new ConnectionSettings { Url = accessInfo.Uri, Login = accessInfo.UserName, Password = accessInfo.Password, Locale = accessInfo.Locale };
      var id = Guid.Empty;
      MethodResultState state;
      var spaces = ProomConnection.Call(settings, c => c.GetProjectSpaces(out id, p => { }), out state);
      if (spaces == null)
      {
        throw new InvalidOperationException(state.StatusMessage);
      }
      memberId = id;
      return spaces.ToList();
    }
  }
}
