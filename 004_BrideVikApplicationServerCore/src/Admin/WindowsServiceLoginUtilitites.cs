using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using BrideVik.ApplicationServer.Core;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.Admin
{
    /// <summary>
    /// Windows account names and the logon account of the installed service.
    /// </summary>
    public static class WindowsServiceLoginUtilitites
    {
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        private const uint SC_MANAGER_CONNECT = 0x00000001;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const string LocalSystemAccount = @".\LocalSystem";

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// Applies the stored account to the installed service. A null password keeps the password the
        /// service has (the installer set it).
        /// </summary>
        public static bool SetServiceAccountSettings(ServiceAccountSettings settings)
        {
            if (settings.ServiceAccountType == ServiceAccountType.LocalSystem)
            {
                return SetWindowsServiceAccount(UnifiedEService.ApplicationName, LocalSystemAccount, null);
            }
            return SetWindowsServiceAccount(UnifiedEService.ApplicationName, BuildServiceUserName(settings.Domain, settings.UserName), settings.Password);
        }

        /// <summary>
        /// Changes the logon account of a service (ChangeServiceConfig). False on any failure.
        /// </summary>
        public static bool SetWindowsServiceAccount(string serviceName, string accountName, string password)
        {
            var manager = IntPtr.Zero;
            var service = IntPtr.Zero;
            try
            {
                manager = ServiceHelper.OpenSCManager(null, null, SC_MANAGER_CONNECT);
                if (manager == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                service = OpenService(manager, serviceName, SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // LocalSystem takes an empty password.
                if (string.Equals(accountName, LocalSystemAccount, StringComparison.OrdinalIgnoreCase))
                {
                    password = string.Empty;
                }
                if (!ServiceHelper.ChangeServiceConfig(service, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, accountName, password, null))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return true;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
            finally
            {
                if (service != IntPtr.Zero)
                    ServiceHelper.CloseServiceHandle(service);
                if (manager != IntPtr.Zero)
                    ServiceHelper.CloseServiceHandle(manager);
            }
        }

        /// <summary>
        /// Whether Windows accepts the credentials. False also when no Windows logon is available.
        /// </summary>
        public static bool IsPasswordOkay(string domain, string userName, string password)
        {
            return GetUserIdentityName(domain, userName, password) != null;
        }

        /// <summary>
        /// The Windows identity name ("DOMAIN\user") of the credentials, or null when the logon fails.
        /// </summary>
        public static string GetUserIdentityName(string domain, string userName, string password)
        {
            var token = IntPtr.Zero;
            try
            {
                if (string.IsNullOrEmpty(userName) || !AdminUtilities.LogonUser(userName, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    return null;
                }
                using (var identity = new WindowsIdentity(token))
                {
                    return identity.Name;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return null;
            }
            finally
            {
                if (token != IntPtr.Zero)
                    AdminUtilities.CloseHandle(token);
            }
        }

        /// <summary>
        /// "domain\user". A local account (no domain, "." or this machine) is written ".\user" as the
        /// service control manager wants it, or "MACHINE\user" with <paramref name="isLocal"/>.
        /// </summary>
        public static string BuildServiceUserName(string domain, string userName, bool isLocal = false)
        {
            if (IsLocalDomain(domain))
            {
                domain = isLocal ? Environment.MachineName : ".";
            }
            return domain + @"\" + userName;
        }

        /// <summary>
        /// Splits "domain\user"; a name without domain is a local account ("."), and "user@domain" is
        /// kept whole with no domain, as LogonUser takes it.
        /// </summary>
        public static void GetUserNameParts(string fullUserName, out string domain, out string userName)
        {
            fullUserName = fullUserName ?? string.Empty;
            var index = fullUserName.IndexOf('\\');
            if (index >= 0)
            {
                domain = fullUserName.Substring(0, index);
                userName = fullUserName.Substring(index + 1);
            }
            else
            {
                domain = fullUserName.Contains("@") ? null : ".";
                userName = fullUserName;
            }
        }

        public static bool AreAccountsEqual(ServiceAccountSettings first, ServiceAccountSettings second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.ServiceAccountType != second.ServiceAccountType)
            {
                return false;
            }
            if (first.ServiceAccountType == ServiceAccountType.LocalSystem)
            {
                return true;
            }
            return string.Equals(first.UserName, second.UserName, StringComparison.OrdinalIgnoreCase)
                && (IsLocalDomain(first.Domain) ? IsLocalDomain(second.Domain) : string.Equals(first.Domain, second.Domain, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsLocalDomain(string domain)
        {
            return string.IsNullOrEmpty(domain) || domain == "." || string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
