using System;
using System.Collections.Generic;
using System.Linq;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.Proom
{
  /// <summary>
  /// The stored server items of one account (syncitems).
  /// </summary>
  public class FileSyncInformations : List<FileSyncInformation>
  {
    private readonly IProomSyncDataService _ProomSyncDataService;

    public FileSyncInformations(IProomSyncDataService proomSyncDataService)
    {
      _ProomSyncDataService = proomSyncDataService;
    }

    /// <summary>
    /// Saves the changed items and deletes the stored ones that are not among the seen items.
    /// </summary>
    internal void Update(IEnumerable<FileSyncInformation> changed, IEnumerable<FileSyncInformation> seen, Guid accessInfoId)
    {
      foreach (var item in changed)
      {
        item.Save(_ProomSyncDataService, accessInfoId, null);
      }
      var seenIds = new HashSet<Guid>(seen.Select(x => x.ItemId));
      var gone = this.Where(x => !seenIds.Contains(x.ItemId)).Select(x => x.ItemId).ToList();
      if (gone.Count > 0)
      {
        _ProomSyncDataService.DeleteSyncItems(gone, accessInfoId, null);
      }
    }
  }
}
