using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrideVik.ApplicationServer.Core
{
    /// <summary>
    /// Installer of the Windows service, run by SelfInstaller (installutil): the logon account comes from
    /// the global settings (ServiceHelper.GetServiceLogin), the description in the Windows language.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceHelper.GetServiceLogin(out var account, out var userName, out var password);

            var processInstaller = new ServiceProcessInstaller
            {
                Account = account,
                Username = userName,
                Password = password
            };
            var serviceInstaller = new ServiceInstaller
            {
                ServiceName = UnifiedEService.ApplicationName,
                DisplayName = UnifiedEService.ApplicationName,
                Description = ServiceHelper.GetDescriptionInWindowsLanguge(),
                StartType = ServiceStartMode.Automatic
            };

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
