/*
 * An observable list of SyncError items that starts empty.
 */
using System.Collections.ObjectModel;

namespace Symeza.Sync.Configuration.ViewModels.Collections
{
    public class ErrorList : ObservableCollection<SyncError>
    {
        public ErrorList()
        {
        }
    }
}
