using System;
using System.Configuration.Install;
using System.Reflection;

namespace BrideVik.Admin
{
    /// <summary>
    /// Installs or uninstalls a service executable through its [RunInstaller] installers, as installutil does.
    /// </summary>
    public static class SelfInstaller
    {
        private static readonly string m_ExePath = Assembly.GetExecutingAssembly().Location;

        public static bool InstallMe()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new[] { m_ExePath });
                return true;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
        }

        public static bool UninstallMe()
        {
            return Uninstall(m_ExePath);
        }

        /// <summary>
        /// Uninstalls the service of the given executable, which may be another copy of this program.
        /// </summary>
        public static bool Uninstall(string exePath)
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new[] { "/u", exePath });
                return true;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
        }
    }
}
