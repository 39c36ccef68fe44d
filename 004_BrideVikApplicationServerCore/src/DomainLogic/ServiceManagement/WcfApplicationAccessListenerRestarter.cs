/*
 * Merges restart requests for the WCF application access listener into a single background worker
 * and logs in again after restarting. Restart records the request and the force flags. If no
 * worker is running it starts one with Task.Run; otherwise the running worker picks the request
 * up. The worker repeats listener restarts while new requests arrive during a pass, and calls the
 * LoginManager only after a pass with no newer request. It then clears its flags under the same
 * instance lock that Restart uses. The listener's ForceRestartRequested event feeds in forced
 * restarts until Dispose detaches it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement
{
    public sealed class WcfApplicationAccessListenerRestarter : IDisposable
    {
        private readonly WcfApplicationAccessListener m_Listener;
        private readonly SettingsManager m_GlobalSettings;
        private readonly LoginManager m_LoginManager;
        private readonly CommunicationSetup.CertificateManager m_CertificateManager;
        /// <summary>
        /// Set by each Restart call that finds no request pending, and cleared by the worker at the
        /// start of each pass. If it is true after a pass, the worker loops again.
        /// </summary>
        private volatile bool m_IsRestartRequested;
        /// <summary>
        /// Once a caller sets the force flags, they stay true until the worker finishes with no
        /// pending request, so later passes in the same run also force the restart and use the
        /// login override.
        /// </summary>
        private volatile bool m_ForceRestart;
        private volatile bool m_ForceLoginOverride;
        /// <summary>
        /// Non-null while a worker is running; the worker sets it itself and clears it under the
        /// lock when it stops.
        /// </summary>
        private volatile Thread m_RestartThread;

        public WcfApplicationAccessListenerRestarter(WcfApplicationAccessListener listener, SettingsManager settingsManager, LoginManager loginManager, [NotNull] CertificateManager certificateManager)
        {
            if (certificateManager == null) throw new ArgumentNullException("certificateManager");

            m_Listener = listener ?? throw new ArgumentNullException("listener");
            m_GlobalSettings = settingsManager ?? throw new ArgumentNullException("settingsManager");
            m_LoginManager = loginManager ?? throw new ArgumentNullException("loginManager");
            m_CertificateManager = certificateManager;
            m_Listener.ForceRestartRequested += M_Listener_ForceRestartRequested;
        }

        private void M_Listener_ForceRestartRequested(object sender, EventArgs e)
        {
            Restart(forceRestart: true);
        }

        public void Dispose()
        {
            m_Listener.ForceRestartRequested -= M_Listener_ForceRestartRequested;

            try
            {
                var thread = m_RestartThread;
                if (thread != null)
                {
                    // Waits at most 5000 milliseconds for a running worker; any exception is
                    // swallowed so Dispose always completes.
                    thread.Join(5000);
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public void Restart(bool forceRestart = false, bool forceLoginOverride = false, bool waitUntilRestarted = false)
        {
            // The force flags are raised before the lock, so even a call that finds a restart
            // already pending passes them on to the pass that handles it.
            if (forceRestart)
            {
                m_ForceRestart = true;
            }
            if (forceLoginOverride)
            {
                m_ForceLoginOverride = true;
            }

            lock (this)
            {
                if (m_IsRestartRequested)
                {
                    AppTracer.WriteLine("Restart already pending");
                    return;
                }
                m_IsRestartRequested = true;

                // The pending flag is set before this check, so a running worker sees it at its
                // next lock check and runs another pass. Example: a call made during a pass sets
                // the flag, and the worker skips login, loops and restarts again.
                if (m_RestartThread != null)
                {
                    AppTracer.WriteLine("Restart thread already running");
                    return;
                }
            }

            AppTracer.WriteLine("Creating restart thread");
            using (var helper = new AwaitWithoutSynchronizationContextHelper())
            {
                var task = RunRestartAsync();
                // With waitUntilRestarted the caller waits through the helper, with a limit of
                // 10000, on the whole worker run. A call that returned early above does not wait
                // at all.
                if (waitUntilRestarted)
                {
                    helper.Await(task, 10000);
                }
            }
        }

        private Task RunRestartAsync()
        {
            return Task.Run(() =>
            {
                // Registered before the pending flag can be cleared, so later callers see a running worker.
                m_RestartThread = Thread.CurrentThread;

                // De lay is a little hack, because the restart may happen directly after a change of a cerificate.
                // It seems there is a kind of delay from service host close to the delete of a certificate which may cause a problem.
                Thread.Sleep(100);

                // Both values are read before the first pass; forceLogin is refreshed under the
                // lock after each pass.
                var pendingRequest = m_IsRestartRequested;
                var forceLogin = m_ForceLoginOverride;
                while (pendingRequest)
                {
                    m_IsRestartRequested = false;
                    AppTracer.WriteLine("Before RestartInternal");

                    RestartInternal(m_ForceRestart);
                    // Login runs only when no new request arrived during this pass, because
                    // another restart is about to follow.
                    if (!m_IsRestartRequested)
                    {
                        Login(forceLogin);
                    }

                    // Checking the flag and clearing the thread reference under the lock that
                    // Restart also takes means a caller either sees a worker that will loop again
                    // or finds none and starts a new one.
                    lock (this)
                    {
                        pendingRequest = m_IsRestartRequested;
                        forceLogin = m_ForceLoginOverride;
                        if (!pendingRequest)
                        {
                            AppTracer.WriteLine("No more pending restart requests");
                            m_RestartThread = null;
                            m_ForceLoginOverride = false;
                            m_ForceRestart = false;
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Login failures are traced and swallowed so the loop and its cleanup still run.
        /// </summary>
        private void Login(bool forceLoginOverride)
        {
            try
            {
                m_LoginManager.Login(forceLoginOverride);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        /// <summary>
        /// Port, mode, server name and password are read fresh from the settings on each pass. The
        /// client certificate comes from CertificateManager and is null when no GUID is set.
        /// </summary>
        private void RestartInternal(bool forceRestart)
        {
            var port = m_GlobalSettings.GetSettingValue<int>(ServiceSettings.General.PortNumber);
            var operationMode = m_GlobalSettings.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            var serverName = m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.ServerName);
            var serverPassword = m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.ServerPassword);
            AppTracer.WriteLine("Begin - Mode=" + operationMode);
            m_Listener.Restart(port, operationMode, serverName, serverPassword, m_CertificateManager.GetClientCertificate(), forceRestart);
            AppTracer.WriteLine("Restart finished");
        }
    }
}
