/*
 * An observable list of SyncOperationStep items, filled in enumeration order from the
 * constructor's sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Symeza.Sync.Configuration.ViewModels.Collections
{
    public class OperationStepsList : ObservableCollection<SyncOperationStep>
    {
        public OperationStepsList(IEnumerable<SyncOperationStep> data)
        {
            foreach (var p in data)
            {
                Add(p);
            }
        }
    }
}
