using Symeza.Sync.Configuration.Services.Interfaces;

namespace Symeza.Sync.Configuration.Services
{
    /// <summary>
    /// The remote provider's account check (Symeza.Sync.Proom) as the configurator's IProomApiService.
    /// </summary>
    public class ProomApiService : Symeza.Sync.Proom.ProomApiService, IProomApiService
    {
    }
}
