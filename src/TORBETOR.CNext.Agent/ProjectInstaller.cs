/*
 * InstallUtil picks up this installer. It registers the agent as an automatically started service
 * under the LocalSystem account and takes the service name from the assembly's description
 * attribute.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace TORBETOR.CNext.Agent
{
    /// <summary>
    /// ProjectInstaller is used in order to install Windows Service via the command Installutil
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            var serviceNameExecuting = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyDescriptionAttribute>().Description;
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // This overwrites the placeholder name set in InitializeComponent, so the installed
            // name always comes from the assembly description, and the display name copies it.
            serviceInstaller.ServiceName = serviceNameExecuting;
            serviceInstaller.DisplayName = serviceInstaller.ServiceName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both installers and adds them to Installers. It must run before the constructor
        /// sets the account, start type and names on them.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            //serviceProcessInstaller
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            //serviceInstaller
            serviceInstaller.ServiceName = "Check \"VersionTools\"";

            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
