/*
 * Describes one entry of a context menu, which can hold its own nested child entries, a command
 * with a parameter and check state, or stand in as a separator line.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Symeza.ViewModel;

namespace Symeza.Sync.Configuration.ViewModel
{
    public class ContextMenuItem : ViewModelDataBase
    {
        private string _Name;

        public ContextMenuItem()
        {
            Name = string.Empty;
            Command = null;

            IsSeparator = false;
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // Only Name raises a change notification here, so changes to the other properties
                // after binding are not announced by this class.
                OnPropertyChanged("Name");
            }
        }

        public ObservableCollection<ContextMenuItem> ContextMenuItems { get; } =
            new ObservableCollection<ContextMenuItem>();

        public ICommand Command { get; set; }
        public bool IsSeparator { get; set; }
        public bool IsCheckable { get; set; }
        public bool IsChecked { get; set; }
        public object Parameter { get; set; }

        public static ContextMenuItem CreateSeparator()
        {
            // A separator keeps the constructor's empty Name and null Command.
            return new ContextMenuItem {IsSeparator = true};
        }
    }
}
