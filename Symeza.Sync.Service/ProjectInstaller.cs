/*
 * Registers the program as a manual-start LocalSystem service named PROOM. Both installers are
 * built in InitializeComponent.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Symeza.Sync.Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    }
}
