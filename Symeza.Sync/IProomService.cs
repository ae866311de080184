using System.Collections.Generic;

namespace Symeza.Sync
{
    /// <summary>
    /// What the service asks the remote provider beyond synchronising.
    /// </summary>
    public interface IProomService
    {
        IEnumerable<ProjectSpaceData> GetProjectInformation();

        FileLinkResult GetFileLink(string id);
    }
}
