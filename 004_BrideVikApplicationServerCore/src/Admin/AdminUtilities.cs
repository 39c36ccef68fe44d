using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace BrideVik.Admin
{
    /// <summary>
    /// Command line switches and administrator rights of the current process (Windows UAC).
    /// </summary>
    public static class AdminUtilities
    {
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// A switch command is a first argument starting with '-' or '/', for example "-s" or "/install".
        /// </summary>
        public static bool IsSwitchCommand(string[] args)
        {
            return args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && (args[0][0] == '-' || args[0][0] == '/');
        }

        public static bool IsRunningAsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool IsRunningAsAdministratorOrLocalSystem()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem || new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// The arguments this process was started with, each quoted, joined by blanks; with the program
        /// path first when <paramref name="includeProgramPath"/> is set.
        /// </summary>
        public static string GetCommandLineArgs(bool includeProgramPath)
        {
            var args = Environment.GetCommandLineArgs().Skip(includeProgramPath ? 0 : 1);
            return string.Join(" ", args.Select(a => "\"" + a + "\""));
        }

        /// <summary>
        /// Starts this program again with administrator rights (UAC prompt) and the given arguments.
        /// False when the start failed or the user refused the elevation.
        /// </summary>
        public static bool TryAdministratorRestart(string arguments)
        {
            return TryProcessStartAsAdmin(Process.GetCurrentProcess().MainModule.FileName, arguments);
        }

        public static bool TryProcessStartAsAdmin(string fileName, string arguments)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                using (Process.Start(startInfo))
                {
                }
                return true;
            }
            catch (Win32Exception ex)
            {
                // ERROR_CANCELLED (1223): the user refused the elevation.
                AppTracer.WriteLine(ex);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Whether the account is a member of the local administrators group. Null when the rights could
        /// not be determined (wrong credentials, no Windows logon available).
        /// </summary>
        public static bool? IsAdministrator(string user, string domain, string password)
        {
            var token = IntPtr.Zero;
            try
            {
                // A network logon gives the full token, not the one UAC filters for interactive logons.
                if (!LogonUser(user, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    return null;
                }
                using (var identity = new WindowsIdentity(token))
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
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
                {
                    CloseHandle(token);
                }
            }
        }
    }
}
