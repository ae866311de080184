/*
 * Keeps an observable list of per-file sync rows in step with successive snapshots of
 * SyncOperationInformation. It reports the count and total size of rows in the Ready state through
 * the callback given at construction. Each row's Id is paired with the UTC time it entered the
 * list, which lets a snapshot merge keep recent rows that the snapshot lacks. State and progress
 * events find rows through Find, which caches the last match, and each merge that removes rows
 * clears that cache.
 */
using Symeza.Sync.Configuration.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Symeza.Sync.Configuration.ViewModels.Collections
{
    public class ProvidersToDoList : ObservableCollection<SyncStateFileViewModel>
    {
        private Action<int, long> SummaryInformationChanged;
        /// <summary>
        /// Holds the UTC time each row's Id was added. Dictionary.Add throws on an Id already
        /// present, so a duplicate Id in the constructor's list throws.
        /// </summary>
        private Dictionary<Guid, DateTime> DateAdded = new Dictionary<Guid, DateTime>();
        private SyncStateFileViewModel _LastItemFound = null;
        public ProvidersToDoList(List<SyncOperationInformation> list
                                , Action<int, long> summaryInformationChanged)
        {
            SummaryInformationChanged = summaryInformationChanged;
            foreach (var s in list)
            {
                Add(new SyncStateFileViewModel(s));
                DateAdded.Add(s.Id, DateTime.UtcNow);
            }
            CalculateTransferSummary();
        }

        internal void Merge(ProvidersToDoList newList)
        {
            Clear();
            _LastItemFound = null;
            DateAdded.Clear();
            foreach (var sync in newList)
            {
                base.Add(sync);
                DateAdded.Add(sync.Id, DateTime.UtcNow);
            }
            CalculateTransferSummary();
        }
        /// <summary>
        /// Replaces rows whose Id is in newList with the new data and adds rows for new Ids. Rows
        /// missing from newList are dropped only once they are at least 90 seconds old. A duplicate
        /// Id inside newList makes Dictionary.Add throw before any row is changed.
        /// </summary>
        internal void Merge(List<SyncOperationInformation> newList)
        {

            var dSync = new Dictionary<Guid, SyncOperationInformation>();
            foreach (SyncOperationInformation sync in newList)
            {
                dSync.Add(sync.Id, sync);
            }
            var deleteItems = new List<SyncStateFileViewModel>();
            foreach (SyncStateFileViewModel local in this)
            {
                if (dSync.ContainsKey(local.Id))
                {
                    var newInfo = dSync[local.Id];
                    dSync.Remove(local.Id);
                    local.Replace(newInfo);
                }
                else
                {
                    DateTime? d = DateAdded.ContainsKey(local.Id) ? this.DateAdded[local.Id] : (DateTime?)null;
                    // Example: a row added 30 s ago and missing from the snapshot stays. At 90 s
                    // or later, or with no recorded time, it is removed.
                    if (d == null || (DateTime.UtcNow - d.Value) >= TimeSpan.FromSeconds(90))
                    {
                        deleteItems.Add(local);
                    }
                }
            }
            if (deleteItems.Count > 0)
            {
                // A removed row may be the cached Find result, so the cache is dropped first.
                _LastItemFound = null;
                foreach(var item in deleteItems)
                {
                    Remove(item);
                    DateAdded.Remove(item.Id);
                }
            }
            if (dSync.Count > 0)
            {
                foreach (var newSync in dSync.Values)
                {
                    Add(new SyncStateFileViewModel(newSync));
                    DateAdded.Add(newSync.Id, DateTime.UtcNow);
                }
            }
            // notifico la dimensione dei file da trasferire 
            CalculateTransferSummary();

        }

        private void CalculateTransferSummary()
        {
            if (SummaryInformationChanged != null)
            {
                var count = 0;
                long totalSize = 0;
                // Only Ready rows count. For example, Ready rows of 100 and 250 bytes report (2,
                // 350), and rows in any other state are skipped.
                foreach (var item in this.Where(p => p.OperationState == SyncOperationState.Ready))
                {
                    count++;
                    totalSize += item.Size;
                }
                SummaryInformationChanged(count, totalSize);
            }

        }

        public SyncStateFileViewModel VisibleItem { get; set; }

        public SyncStateFileViewModel Find(Guid id)
        {
            // Repeated events for the same file hit this cached row without scanning the list.
            if (_LastItemFound != null && _LastItemFound.Id == id) {
                return _LastItemFound;
            }
            foreach (SyncStateFileViewModel s in this)
            {
                if (s.Id == id)
                {
                    _LastItemFound = s;
                    return _LastItemFound;
                }

            }
            return null;
        }

        internal void ChangeItemState(SyncStateChangedEventArgs e)
        {
            // trovo la riga
            SyncStateFileViewModel itm = Find(e.Step.FileId);
            if (itm != null)
            {
                itm.OperationState = e.Step.OperationState;
                VisibleItem = itm;
                // The collection raises PropertyChanged for VisibleItem itself, because
                // VisibleItem is an auto-property with no notification.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(VisibleItem)));
                // A change to the None state skips the summary recalculation.
                if (itm.OperationState != SyncOperationState.None) { 
                    CalculateTransferSummary();
                }
            }
        }

        internal void ChangeItemProgress(FileProgressEventArgs e)
        {
            var itm = Find(e.Id);
            if (itm != null)
            {
                itm.Percent = e.Percent;
                itm.IsCancelled = e.IsCancelled;
            }
        }

    }
}
