/*
 * Holds a configuration's directory for binding and remembers its starting value. Validation runs
 * only once the directory differs from that value, compared case-insensitively with the invariant
 * culture. A changed directory gets its error text from Configuration.DirectoryIsEmpty, and going
 * back to the starting value clears the error. Both properties raise change notifications only
 * when their value actually changes.
 */
using Symeza.ViewModel;
using System;

namespace Symeza.Sync.IO
{
    class ConfigurationViewModel : ViewModelBase<IView>
    {
        string _DirectoryOriginal;
        internal ConfigurationViewModel(Configuration config) : base(null)
        {
            _DirectoryOriginal = config.Directory;
            // Setting the directory through the property raises the notification, and an unchanged
            // starting value leaves ErrorText empty.
            this.Directory = config.Directory;
        }

        private string _Directory;
        public string Directory
        {
            get
            {
                return _Directory;
            }
            set
            {
                if (_Directory != value)
                {
                    _Directory = value;
                    // For example, "C:\Sync" against an original of "c:\sync" counts as unchanged,
                    // so no check runs.
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(_Directory, _DirectoryOriginal) != 0)
                    {
                        string errorText;
                        // Only the out text is used here, and the check's return value is not
                        // read.
                        Configuration.DirectoryIsEmpty(_Directory, out errorText);
                        this.ErrorText = errorText;
                    }
                    else
                    {
                        this.ErrorText = "";
                    }
                    this.OnPropertyChanged("Directory");
                }
            }
        }


        private string _ErrorText = string.Empty;
        public string ErrorText
        {
            get
            {
                return _ErrorText;
            }
            set
            {
                if (_ErrorText != value)
                {
                    _ErrorText = value;
                    this.OnPropertyChanged("ErrorText");
                }
            }
        }
    }
}
