/*
 * Wraps one sync operation for display. Name, size, path, id and account are read through from the
 * wrapped operation on every access, while state, progress and cancellation are held here and
 * raise change notifications. The state is seeded from the operation once at construction and
 * later updated through Replace with fresh operation information. Setting Percent also refreshes
 * the derived uploaded byte count and moves an error state back to idle.
 */
using System;
using Symeza.ViewModel;

namespace Symeza.Sync.Configuration.ViewModel
{
    public class SyncStateFileViewModel : ViewModelDataBase
    {
        private readonly ISyncOperation _operation;
        private SyncOperationState _state;
        private double _percent;
        private bool _isCancelled;

        internal SyncStateFileViewModel(ISyncOperation operation)
        {
            _operation = operation;
            // Read once here; afterwards the state only changes through the OperationState setter,
            // directly or via Replace.
            _state = operation.OperationState;
        }

        public string Name
        {
            get
            {
                return _operation.Name;
            }
        }

        public long Size
        {
            get
            {
                return _operation.Size;
            }
        }

        public long UploadedBytes
        {
            get
            {

                // Multiplies the size by Percent as a fraction: Size 2000 with Percent 0.25 gives
                // 500. Convert.ToInt64 rounds to the nearest whole number, with halves going to
                // the even neighbour.
                return Convert.ToInt64(_operation.Size * Percent);
            }
        }

        public string Path
        {
            get
            {
                return _operation.Path;
            }
        }

        public Guid Id
        {
            get
            {
                return _operation.Id;
            }
        }

        public string AccountName
        {
            get
            {
                return _operation.AccountName;
            }
        }

        public SyncOperationState OperationState
        {
            get
            {
                return _state;
            }
            set
            {
                // Setting the same state again raises no notification.
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(OperationState));
                }
            }
        }

        internal void Replace(SyncOperationInformation newElement)
        {
            // Only the state is taken from the new information; the other values are still read
            // from the wrapped operation.
            OperationState = newElement.OperationState;
        }

        public double Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                if (_percent != value)
                {
                    // Any progress change clears an Error state to Idle, and that raises its own
                    // OperationState notification before Percent is stored.
                    if (OperationState == SyncOperationState.Error)
                    {
                        OperationState = SyncOperationState.Idle;
                    }
                    _percent = value;
                    OnPropertyChanged(nameof(Percent));
                    // UploadedBytes is derived from Percent, so bindings to it must be told as
                    // well.
                    OnPropertyChanged(nameof(UploadedBytes));
                }
            }
        }

        public bool IsCancelled
        {
            get { return _isCancelled; }
            set
            {
                if (_isCancelled != value)
                {
                    _isCancelled = value;
                    OnPropertyChanged(nameof(IsCancelled));
                }
            }
        }

    }
}
