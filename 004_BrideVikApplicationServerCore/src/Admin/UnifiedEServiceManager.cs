/*
 * Wraps a ServiceController for the service named UnifiedEService.ApplicationName. Static checks
 * tell whether that service is installed and whether its registered executable differs from the
 * running assembly. Instance methods start, continue or stop it, waiting up to 30 seconds. Each
 * status query through GetStatus refreshes the controller first, and Dispose releases the
 * controller.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using BrideVik.ApplicationServer.Core;
using Microsoft.Win32;

namespace BrideVik.Admin
{
    /// <summary>
    /// Controls the installed Windows service of this program through the service control manager.
    /// </summary>
    public sealed class UnifiedEServiceManager : IDisposable
    {
        /// <summary>
        /// This is the shared wait limit. WaitForStatus throws a
        /// System.ServiceProcess.TimeoutException when the limit passes; only StopService catches
        /// it.
        /// </summary>
        private static readonly TimeSpan m_Timeout = TimeSpan.FromSeconds(30);

        public UnifiedEServiceManager()
        {
            ServiceController = new ServiceController(UnifiedEService.ApplicationName);
        }

        public ServiceController ServiceController { get; }

        /// <summary>
        /// False also when the service control manager cannot be asked (no Windows).
        /// </summary>
        public static bool IsServiceInstalled
        {
            get
            {
                try
                {
                    return ServiceController.GetServices().Any(s => s.ServiceName == UnifiedEService.ApplicationName);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The installed service runs another copy of the program than the one beside this process.
        /// </summary>
        public static bool IsReinstallRequired
        {
            get
            {
                if (!IsServiceInstalled)
                {
                    return false;
                }
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + UnifiedEService.ApplicationName))
                    {
                        // The registered path may carry blanks and quotes around it: a quoted
                        // C:\App\svc.exe becomes C:\App\svc.exe. A missing key or value gives
                        // null, which counts as needing a reinstall.
                        var imagePath = (key?.GetValue("ImagePath") as string)?.Trim().Trim('"');
                        if (string.IsNullOrEmpty(imagePath))
                        {
                            return true;
                        }
                        var exePath = Assembly.GetExecutingAssembly().Location;
                        // GetFullPath resolves relative parts before the case-insensitive
                        // comparison.
                        return !string.Equals(Path.GetFullPath(imagePath), Path.GetFullPath(exePath), StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    // A failed registry read reports that no reinstall is needed.
                    return false;
                }
            }
        }

        public bool IsServiceRunning => GetStatus() == ServiceControllerStatus.Running;

        public bool IsServiceStopped => GetStatus() == ServiceControllerStatus.Stopped;

        public bool IsServiceStopPending => GetStatus() == ServiceControllerStatus.StopPending;

        /// <summary>
        /// Starts (or continues) the service unless it runs already and waits until it runs.
        /// </summary>
        public void EnsureServiceRunning()
        {
            var status = GetStatus();
            if (status == ServiceControllerStatus.Running)
            {
                return;
            }
            // A stopping service cannot be started, so the code first waits for Stopped and then
            // reads the status again.
            if (status == ServiceControllerStatus.StopPending)
            {
                ServiceController.WaitForStatus(ServiceControllerStatus.Stopped, m_Timeout);
                status = GetStatus();
            }
            if (status == ServiceControllerStatus.Paused)
            {
                ServiceController.Continue();
            }
            else if (status == ServiceControllerStatus.Stopped)
            {
                ServiceController.Start();
            }
            // Other states, such as StartPending, fall through to this wait. If the service is not
            // running within 30 seconds, the timeout exception reaches the caller.
            ServiceController.WaitForStatus(ServiceControllerStatus.Running, m_Timeout);
        }

        /// <summary>
        /// Stops the service and waits for it; true when it is stopped.
        /// </summary>
        public bool StopService()
        {
            var status = GetStatus();
            // No Stop request is sent to a service that is already stopped or stopping; the wait
            // below covers both cases.
            if (status != ServiceControllerStatus.Stopped && status != ServiceControllerStatus.StopPending)
            {
                ServiceController.Stop();
            }
            try
            {
                ServiceController.WaitForStatus(ServiceControllerStatus.Stopped, m_Timeout);
            }
            catch (System.ServiceProcess.TimeoutException ex)
            {
                AppTracer.WriteLine(ex);
            }
            // A timeout is only traced. The result comes from a fresh status read, so false means
            // the service has not reached Stopped.
            return IsServiceStopped;
        }

        public void Dispose()
        {
            ServiceController.Dispose();
        }

        private ServiceControllerStatus GetStatus()
        {
            // Refresh drops the status the controller cached, so the returned status is current.
            ServiceController.Refresh();
            return ServiceController.Status;
        }
    }
}
