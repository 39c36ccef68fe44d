/*
 * Controls how the service and its companion UI start with Windows, and works out which account
 * the service runs under. UpdateStartupBehavior makes two changes together: it writes or removes a
 * machine-wide Run registry value that launches the UI executable, and it sets the service start
 * type through the native service control manager calls declared below. GetStartUpState reads the
 * start mode back through a WMI query instead, so writing and reading take different routes.
 * GetServiceLogin reads account settings from the global settings store and falls back to
 * LocalSystem whenever the settings select it, the password check fails, or anything throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using BrideVik.Admin;
using BrideVik.Settings;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Core
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Passed to ChangeServiceConfig for the service type and error control, so that Windows
        /// keeps those values and only the start type changes.
        /// </summary>
        const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        const uint SERVICE_QUERY_CONFIG = 0x00000001;
        /// <summary>
        /// Change-config access is the right ChangeServiceConfig needs, and query-config access is
        /// requested with it.
        /// </summary>
        const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        /// <summary>
        /// Full access to the service control manager needs administrator rights; without them
        /// OpenSCManager returns zero and ChangeStartMode throws.
        /// </summary>
        const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;



        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the failure code after a false
        /// return.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ChangeServiceConfig(IntPtr hService, uint nServiceType, uint nStartType, uint nErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, [In] char[] lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll")]
        public static extern int CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Refused and Error come from GetStartUpState when the security demand fails or another
        /// exception occurs; Unknown is kept when no service matches the query.
        /// </summary>
        public enum StartupState
        {
            Disabled = 0,
            Enabled = 1,
            Refused = 2,
            Error = 3,
            Unknown = 4
        }

        #region Startup Behavior


        /// <summary>
        /// False selects Manual rather than Disabled, so the service can still be started on
        /// demand. Every exception is traced and swallowed, so the caller gets no failure signal,
        /// and a registry failure does not stop the start type change because the registry helpers
        /// have their own try blocks.
        /// </summary>
        public static void UpdateStartupBehavior(bool isAutoStarted)
        {
            try
            {
       
                // Only its ServiceController is read here, to supply the name of the service whose
                // start type changes.
                using (UnifiedEServiceManager windowsServiceManager = new UnifiedEServiceManager())
                {
              
                    if (isAutoStarted)
                    {
                        RegisterUiStartup();
                        ChangeStartMode(windowsServiceManager.ServiceController, ServiceStartMode.Automatic);
                    }
                    else
                    {
                        UnregisterUiStartup();
                        ChangeStartMode(windowsServiceManager.ServiceController, ServiceStartMode.Manual);
                    }
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }


        }


        /// <summary>
        /// Opens the local service control manager (null machine and default database), then the
        /// named service, then rewrites only its start type. ServiceStartMode values match the
        /// Win32 start codes, so the cast passes Automatic as 2 and Manual as 3 directly.
        /// </summary>
        private static void ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {

            var scManagerHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManagerHandle == IntPtr.Zero)
                throw new ExternalException("Open Service Manager Error");

            var serviceHandle = OpenService(
                scManagerHandle,
                svc.ServiceName,
                SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);
            if (serviceHandle == IntPtr.Zero)
                throw new ExternalException("Open Service Error");

            // Every argument except the start type is SERVICE_NO_CHANGE or null, which keeps the
            // binary path, account, password, dependencies and display name as they are.
            var result = ChangeServiceConfig(
                serviceHandle,
                SERVICE_NO_CHANGE,
                (uint)mode,
                SERVICE_NO_CHANGE,
                null,
                null,
                IntPtr.Zero,
                null,
                null,
                null,
                null);

            if (result == false)
            {
                // The error code is read right after the failing call, before another call can
                // overwrite it, and Win32Exception turns it into the system message text.
                int nError = Marshal.GetLastWin32Error();
                var win32Exception = new Win32Exception(nError);
                throw new ExternalException("Could not change service start type: "
                    + win32Exception.Message);
            }

            // The handles are closed in the reverse order of opening.
            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scManagerHandle);
        }





        /// <summary>
        /// Get the Hmi service startup type.
        /// </summary>
        /// <param name="svc"></param>
        /// <returns>Startup type</returns>
        public static StartupState GetStartUpState(ServiceController svc)
        {
            //[2]: http://stackoverflow.com/questions/1475921/get-windows-service-start-up-type
            StartupState function = StartupState.Unknown;

            try
            {
                // Demanding an unrestricted permission set throws SecurityException when the code
                // is not fully trusted, and the method then returns Refused.
                var permissions = new PermissionSet(PermissionState.Unrestricted);
                permissions.Demand();

                // Escapes backslashes and single quotes for the WQL string literal, so O'Name
                // becomes O\'Name. A null name becomes empty, matches no service, and leaves the
                // result Unknown.
                string escapedServiceName = (svc.ServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

                ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_Service WHERE Name='" + escapedServiceName + "'");

                // Windows service names are unique, so at most one object is expected; if several
                // matched, the last one would decide the result.
                foreach (ManagementObject mngObject in objectSearcher.Get())
                {
                    // Win32_Service reports StartMode as strings such as "Auto", "Manual" or
                    // "Disabled"; only "Disabled" maps to Disabled, and every other mode,
                    // including Manual, counts as Enabled.
                    if (mngObject["StartMode"].ToString() == "Disabled")
                        function = StartupState.Disabled;
                    else
                        function = StartupState.Enabled;
                }

                return function;
            }
            catch (SecurityException)
            {
                return StartupState.Refused;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return StartupState.Error;
            }
        }

        #endregion Startup Behavior


        #region UI Starup Registration

        /// <summary>Registers the Hmi manager in the windows autostart using the Run registry key so that the manager is started after a system boot/session logon.</summary>
        private static void RegisterUiStartup()
        {
            try
            {
                UnregisterUiStartup(); // Delete existing keys before creating new...

                // Opens the Run key writable under the machine-wide hive, which needs
                // administrator rights. If the key does not exist, OpenSubKey returns null and
                // nothing is written.
                RegistryKey regKey = GetBaseKey().OpenSubKey(m_StartupRegPath, true);
                if (regKey != null)
                {
                    // The value is named by the fixed constant m_StartupAppName, so
                    // UnregisterUiStartup can find and delete it later.
                    regKey.SetValue(m_StartupAppName, GetUiManagerExeCommand());
                    regKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }



        /// <summary>Remove Hmi manager from the windows autostart using the UI - Run registry key.</summary>
        private static void UnregisterUiStartup()
        {
            try
            {
                RegistryKey regKey = GetBaseKey().OpenSubKey(m_StartupRegPath, true);

                if (regKey != null)
                {
                    // The check avoids DeleteValue, which throws when the named value is missing.
                    if (regKey.GetValueNames().Contains(m_StartupAppName))
                        regKey.DeleteValue(m_StartupAppName);
                    regKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }



        /// <summary>Opens the registry base key where the caller is allowed to change values.</summary>
        /// <returns>Opened registry key</returns>
        static RegistryKey GetBaseKey()
        {
            // This function is important because we need to make explicit 64-bit or 32-bit base key registry access during the install process
            // while otherwise is will determine the view depending on the host process (32-bit -> 32-bit key, 64 -> 64-bit key)
            // msdn -> http://msdn.microsoft.com/de-de/library/microsoft.win32.registrykey.aspx

            if (Environment.Is64BitOperatingSystem)
            {
                // Use 64-bit registry, do not use the 32-bit parts 
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {   // Windows 32-bit OS
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
        }


        /// <summary>Builds the UI manager startup command.</summary>
        /// <returns> String with the UI manager command to start up the UI manager providing required command-line arguments.</returns>
        static string GetUiManagerExeCommand()
        {
            // The UI executable is expected in the same folder as the executing assembly; for an
            // assembly in C:\App the path becomes C:\App\ followed by the executable name.
            var managerExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BrideVik.ApplicationServer.UI.exe");

            // Quoting keeps a path with spaces as a single command, and /nowindow is appended
            // after the closing quote as a separate argument.
            return '\"' + managerExePath + '\"' + " /nowindow";
        }

        #endregion UI Starup Registration



        /// <summary>Gets the service description in the language of the Windows operating system.</summary>
        /// <returns>Description in operating system language.</returns>
        public static string GetDescriptionInWindowsLanguge()
        {
            // Uses the culture installed with the operating system rather than the current
            // thread's culture; any German variant, such as de-AT giving "de", selects the German
            // text, and every other language gets English.
            if (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.StartsWith("de", StringComparison.InvariantCultureIgnoreCase))
                return "Der Unified-E Dienst ermöglicht die Kommunikation zwischen der Unified-E App und Endpunkten.";
            else
                return "This service enables the communication between Unified-E apps and endpoints.";
        }

        #region Service Rights

        /// <summary>
        /// Name of the value under the Run key; register and unregister must use the same name.
        /// </summary>
        const string m_StartupAppName = "UnifiedEManager";
        const string m_StartupRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        #endregion



        #region POP- Accounting / Permissions



        public static void Test()
        {
            ServiceAccount account;
            string serviceUserName;
            string servicePassword;

            GetServiceLogin(out account, out serviceUserName, out servicePassword);
        }

        /// <summary>
        /// The out values start as LocalSystem with no credentials, and only a full pass through
        /// the checks below switches them to a user account.
        /// </summary>
        public static void GetServiceLogin(out ServiceAccount account, out string serviceUserName, out string servicePassword)
        {
            // [LocalSystem] 
            account = ServiceAccount.LocalSystem;
            serviceUserName = null;
            servicePassword = null;

            try
            {
                SettingsManager globalSettingsManager = CoreServices.CreateGlobalSettingsManager();

                var serviceAccountType = globalSettingsManager.GetSettingValue<ServiceAccountType>(ServiceSettings.ServiceAccount.ServiceAccountType);
                var userName = globalSettingsManager.GetSettingValue<string>(ServiceSettings.ServiceAccount.UserName);
                var domain = globalSettingsManager.GetSettingValue<string>(ServiceSettings.ServiceAccount.Domain);
   
                // The stored password is protected, so it is unprotected before the credential
                // check and before it is returned.
                var password = SystemUtilities.GetUnprotectedText(globalSettingsManager.GetSettingValue<string>(ServiceSettings.ServiceAccount.Password));

                // Check service account type
                if (serviceAccountType == ServiceAccountType.LocalSystem)
                    return; // [ServiceAccount.LocalSystem] Caller is okay with [LocalSystem]!


                // Double check whether the determined setup  user is valid/authorized to create/run the windows service
                if (WindowsServiceLoginUtilitites.IsPasswordOkay(domain, userName, password) == false)
                    return; // [ServiceAccount.LocalSystem] Invalid credentials -> set service account to LocalSystem instead

                account = ServiceAccount.User;
                // The user name is built from the domain and user settings with isLocal set to
                // false.
                serviceUserName = WindowsServiceLoginUtilitites.BuildServiceUserName(domain, userName, isLocal: false);
                servicePassword = password;
            }
            catch (Exception )
            {
                // Any exception, whether from reading settings, unprotecting the password or
                // checking credentials, yields LocalSystem with null user name and password.
                account = ServiceAccount.LocalSystem;
                serviceUserName = null;
                servicePassword = null;
            }
        }

        #endregion

    }

}
