using System.Windows.Controls;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// Shows the root folder; choosing another one moves the files (RootFolderControlViewModel).
    /// </summary>
    public partial class RootFolderControl : UserControl
    {
        public RootFolderControl()
        {
            InitializeComponent();
        }
    }
}
