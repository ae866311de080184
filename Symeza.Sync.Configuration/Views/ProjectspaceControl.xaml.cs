using System.Windows.Controls;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// The project spaces of an account to synchronise, and the file size limit.
    /// </summary>
    public partial class ProjectspaceControl : UserControl
    {
        public ProjectspaceControl()
        {
            InitializeComponent();
        }
    }
}
