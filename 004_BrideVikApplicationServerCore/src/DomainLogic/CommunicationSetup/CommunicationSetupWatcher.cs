/*
 * Keeps the server's communication setup, such as router port forwarding, in line with its
 * settings and network state, but does so only when the process has administrator rights. The
 * constructor subscribes to change notifications from the external IP provider, the operation mode
 * setting and the connectivity manager, then starts a background thread. That thread checks
 * certificate auto-renewal at intervals and re-runs the adjustment while the setup manager reports
 * it unexecuted. Requests go through BeginAdjustCommunicationSetup, which merges overlapping
 * requests into one follow-up run, and m_AdjustLock serializes the adjustment work itself.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup
{
    public sealed class CommunicationSetupWatcher : IDisposable
    {
        private readonly SettingsManager m_SettingsManager;
        private readonly ConnectivityManager m_ConnectivityManager;
        private readonly CommunicationSetupManager m_CommunicationSetupManager;
        private readonly ExternalIpAddressProvider m_ExternalIpAddressProvider;
        private readonly WcfApplicationAccessListenerRestarter m_ApplicationAccessListenerRestarter;
        private readonly CertificateManager m_CertificateManager;
        private readonly SettingValue m_CurrentOperationModeValue;
        /// <summary>
        /// Ends the background loop's wait when set; it is also null when the constructor returned
        /// early without rights, which tells Dispose that there is no thread to join.
        /// </summary>
        private readonly ManualResetEvent m_DisposeEvent;
        private readonly Thread m_Thread;
        /// <summary>
        /// Both flags are read and written only under lock(this); a request arriving while
        /// m_IsUpdateRunning is true sets m_IsRestartRequired instead of starting a second run.
        /// </summary>
        private bool m_IsRestartRequired;
        private bool m_IsUpdateRunning;
        /// <summary>
        /// Serializes AdjustCommunicationSetupInternal between the thread-pool path and the
        /// synchronous call from EnsureCommunicationSetupOkay.
        /// </summary>
        private object m_AdjustLock = new object();

        public CommunicationSetupWatcher(SettingsManager settingsManager,
            CommunicationSetupManager communicationSetupManager,
            ExternalIpAddressProvider externalIpAddressProvider,
            ConnectivityManager connectivityManager,
            WcfApplicationAccessListenerRestarter applicationAccessListenerRestarter,
            [NotNull] CertificateManager certificateManager)
        {
            // The null checks run before the rights check, so null arguments throw even for a
            // process without administrator rights.
            if (settingsManager == null)
            {
                throw new ArgumentNullException("settingsManager");
            }
            if (communicationSetupManager == null)
            {
                throw new ArgumentNullException("communicationSetupManager");
            }
            if (externalIpAddressProvider == null)
            {
                throw new ArgumentNullException("externalIpAddressProvider");
            }
            if (connectivityManager == null)
            {
                throw new ArgumentNullException("connectivityManager");
            }
            if (applicationAccessListenerRestarter == null)
            {
                throw new ArgumentNullException("applicationAccessListenerRestarter");
            }
            if (certificateManager == null)
            {
                throw new ArgumentNullException("certificateManager");
            }
            //Communication setup only possible with admin rights
            if (!SystemUtilities.IsAdministrator())
            {
                // Returning here leaves every field null, adds no handlers and starts no thread;
                // Dispose and EnsureCommunicationSetupOkay test for these nulls.
                return;
            }

            m_SettingsManager = settingsManager;
            m_CommunicationSetupManager = communicationSetupManager;
            m_ApplicationAccessListenerRestarter = applicationAccessListenerRestarter;
            m_CertificateManager = certificateManager;

            // Keep ExternalIpAddressProvider alive
            m_ExternalIpAddressProvider = externalIpAddressProvider;
            m_ExternalIpAddressProvider.PropertyChanged += m_ExternalIpAddressProvider_PropertyChanged;

            m_CurrentOperationModeValue = m_SettingsManager.GetSettingObject<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            m_CurrentOperationModeValue.PropertyChanged += m_CurrentOperationModeValue_PropertyChanged;

            m_ConnectivityManager = connectivityManager;
            m_ConnectivityManager.PropertyChanged += ConnectivityManger_PropertyChanged;

            // The thread is started last because Run immediately uses the fields and handlers
            // assigned above.
            m_DisposeEvent = new ManualResetEvent(false);
            m_Thread = new Thread(Run);
            m_Thread.Start();
        }

        public void Dispose()
        {
            try
            {
                if (m_DisposeEvent != null)
                {
                    // Setting the event makes WaitOne in Run return true, and Join blocks until
                    // the current loop iteration finishes; adjustments already queued on the
                    // thread pool are not waited for.
                    m_DisposeEvent.Set();
                    m_Thread.Join();
                    m_DisposeEvent.Dispose();
                }

                if (m_ExternalIpAddressProvider != null)
                {
                    m_ExternalIpAddressProvider.PropertyChanged -= m_ExternalIpAddressProvider_PropertyChanged;
                }

                if (m_CurrentOperationModeValue != null)
                {
                    m_CurrentOperationModeValue.PropertyChanged -= m_CurrentOperationModeValue_PropertyChanged;
                }

                if (m_ConnectivityManager != null)
                {
                    m_ConnectivityManager.PropertyChanged -= ConnectivityManger_PropertyChanged;
                }
            }
            catch (Exception e)
            {
                // Failures while disposing are traced rather than rethrown.
                AppTracer.WriteLine(e);
            }
        }

        /// <summary>
        /// Runs the adjustment synchronously on the caller's thread and passes true, so port
        /// forwarding is uninstalled when no required state uses it; unlike the background path it
        /// does not take GlobalOperationLock.
        /// </summary>
        public void EnsureCommunicationSetupOkay()
        {
            // Without admin rights the constructor set nothing up, so there is nothing to adjust
            if (m_SettingsManager == null)
            {
                return;
            }
            // No Cancel needed the disposing of that object will block if running
            AdjustCommunicationSetupInternal(true);
        }

        private void m_CurrentOperationModeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the setting's value start an adjustment; other property
            // notifications are ignored.
            if (e.PropertyName == "Value")
            {
                // Use a << BeginInvoke >> because adjusting the Communication is more focused on the user.
                BeginAdjustCommunicationSetup();
            }
        }

        /// <summary>
        /// The method is async void, so callers return at the first await and never observe its
        /// failures; exceptions from the work are caught and traced below. For example, if three
        /// changes arrive during one run, each sets the restart flag, and exactly one follow-up run
        /// starts after the current run ends.
        /// </summary>
        private async void BeginAdjustCommunicationSetup()
        {
            lock (this)
            {
                if (m_IsUpdateRunning)
                {
                    m_IsRestartRequired = true;
                    return;
                }
                // Clearing the flag here means every request made before this point is covered by
                // the run about to start.
                m_IsRestartRequired = false;
                m_IsUpdateRunning = true;
            }

            try
            {
                // The work moves to the thread pool and takes GlobalOperationLock before
                // m_AdjustLock inside AdjustCommunicationSetupInternal.
                await Task.Run(() =>
                {
                    lock (CommunicationSetupUtilities.GlobalOperationLock)
                    {
                        AdjustCommunicationSetupInternal();
                    }
                });
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }

            bool isRestartRequired;
            // Clearing the running flag and reading the restart flag in the same lock means a
            // later request either is seen here or starts its own run.
            lock (this)
            {
                m_IsUpdateRunning = false;
                isRestartRequired = m_IsRestartRequired;
            }

            if (isRestartRequired)
            {
                BeginAdjustCommunicationSetup();
            }
        }

        /// <summary>
        /// Reads port, operation mode and certificate thumbprint, refreshes the shared states, and
        /// builds the list of required setups. For each port forwarding entry it refreshes and
        /// renews the router mappings. If the entry was not installed, it rebuilds the states after
        /// the renewal and installs only when they still show port forwarding missing.
        /// </summary>
        private void AdjustCommunicationSetupInternal(bool uninstallUnusedPortForwardings = false)
        {
            lock (m_AdjustLock)
            {
                var settings = this.m_SettingsManager;
                var portNumber = settings.GetSettingValue<int>(ServiceSettings.General.PortNumber);
                var gatewayOperationMode = settings.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
                var certificateThumbprint = settings.GetSettingValue<string>(ServiceSettings.General.CertificateGuid);

                // States are updated before the required list is built so that it reflects the
                // current port and certificate.
                CommunicationSetupUtilities.UpdateStates(certificateThumbprint, portNumber);

                var requiredCommunicationSetupStates = CommunicationSetupStatesCreator.GetCommunicationSetupStates(this.m_ConnectivityManager, gatewayOperationMode, portNumber, certificateThumbprint);
                var isUpnpStateRequired = false;

                foreach (var communicationSetupState in requiredCommunicationSetupStates)
                {
                    if (communicationSetupState.SetupType == CommunicationSetupType.PortForwarding)
                    {
                        isUpnpStateRequired = true;

                        this.m_ConnectivityManager.RefreshPortMappingInfos();
                        this.m_ConnectivityManager.RenewPortForwarding();

                        if (communicationSetupState.IsInstalled == false)
                        {
                            CommunicationSetupUtilities.UpdateStates(certificateThumbprint, portNumber);
                            var refreshedCommunicationSetupState = CommunicationSetupStatesCreator.GetCommunicationSetupStates(this.m_ConnectivityManager, gatewayOperationMode, portNumber, certificateThumbprint).FirstOrDefault(a => a.SetupType == CommunicationSetupType.PortForwarding);
                            // Installs when the refreshed list has no port forwarding entry (null)
                            // or when that entry is not installed.
                            if (refreshedCommunicationSetupState?.IsInstalled != true)
                            {
                                AppTracer.WriteLine("Installing");
                                this.m_CommunicationSetupManager.ExcecuteCommunicationSetups(this.m_ConnectivityManager, this.m_SettingsManager, new[] { communicationSetupState.SetupType }, CommunicationSetupActionType.Install);
                            }

                            this.m_ConnectivityManager.RefreshPortMappingInfos();
                        }
                    }
                }

                // The non-short-circuit & gives the same result as && for two bools here; the
                // uninstall runs only for the synchronous call and only when no required state is
                // port forwarding.
                if (!isUpnpStateRequired & uninstallUnusedPortForwardings)
                {
                    this.m_CommunicationSetupManager.ExcecuteCommunicationSetups(this.m_ConnectivityManager, this.m_SettingsManager, new[] { CommunicationSetupType.PortForwarding }, CommunicationSetupActionType.Uninstall);
                    this.m_ConnectivityManager.RefreshPortMappingInfos();
                }
            }
        }

        /// <summary>
        /// Starts one adjustment at once, waits 3 seconds, then loops every 60 seconds, or 30
        /// seconds with a debugger attached. WaitOne returns false on timeout, so the loop
        /// continues, and true once Dispose sets the event.
        /// </summary>
        private void Run()
        {
            BeginAdjustCommunicationSetup();

            var currentSecond = 60;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                currentSecond = 30;
            }
            Thread.Sleep(3000);
            do
            {
                //Check if we should start to renew the certificate
                if (RenewCertificateHelper.IsAutoRenewalDue(m_SettingsManager, m_CertificateManager))
                {
                    // Renewal is started without waiting for it to finish, so the loop goes on to
                    // the setup check.
                    RenewCertificateHelper.StartRenewCertificateAsync(m_SettingsManager, m_CertificateManager, m_ApplicationAccessListenerRestarter);
                }

                // Setups that the manager still reports as unexecuted are retried on each
                // interval.
                if (!m_CommunicationSetupManager.AreCommunicationSetupsExecuted)
                {
                    BeginAdjustCommunicationSetup();
                }

            } while (!m_DisposeEvent.WaitOne(new TimeSpan(0, 0, currentSecond)));
        }

        /// <summary>
        /// Returns null when the provider has no gateway information yet.
        /// </summary>
        private string GetExternalIpAddress()
        {
            var gatewayInfo = this.m_ExternalIpAddressProvider.GatewayInfo;

            if (gatewayInfo != null)
            {
                return gatewayInfo.ExternalIpAddress;
            }

            return null;
        }

        /// <summary>
        /// A connectivity or local address change restarts the application access listener when the
        /// internet is reachable and the mode is DirectUpnp; it does not itself start a setup
        /// adjustment.
        /// </summary>
        private void ConnectivityManger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInternetConnected" || e.PropertyName == "DefaultLocalIpAddress")
            {
                if (this.m_ConnectivityManager.IsInternetConnected && this.m_CurrentOperationModeValue.GetValue<GatewayOperationMode>() == GatewayOperationMode.DirectUpnp)
                {
                    this.m_ApplicationAccessListenerRestarter.Restart(true);
                }
            }
        }

        private void m_ExternalIpAddressProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a gateway change that yields a non-null external address triggers an
            // adjustment.
            if (e.PropertyName == "GatewayInfo")
            {
                // Could be null
                if (GetExternalIpAddress() != null)
                {
                    // Use a << BeginInvoke >> because adjusting the Communication is more focused on the user.
                    BeginAdjustCommunicationSetup();
                }
            }
        }
    }
}
