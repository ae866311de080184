using Symeza.Sync.Configuration.Services.Interfaces;

namespace Symeza.Sync.Configuration.Services
{
    /// <summary>
    /// The local provider's root-folder logic (Symeza.Sync.IO) as the configurator's IRootFolderService.
    /// </summary>
    public class RootFolderService : Symeza.Sync.IO.RootFolderService, IRootFolderService
    {
    }
}
