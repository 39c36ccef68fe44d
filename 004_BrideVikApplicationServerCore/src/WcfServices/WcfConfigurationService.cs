using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Security.Principal;
using System.IO;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.Web.Interfaces;
using BrideVik.Web.ApiClient;
using BrideVik.DiagnosisReport;
using BrideVik.Admin;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    // In addition to the WCF behavior attributes, this also has to be set within "BrideVik.Service/App.config:/configuration/system.serviceModel/services" like
    // <service behaviorConfiguration="WcfConfigurationService_Behavior" name="BrideVik.ApplicationServer.Core.WcfServices.WcfConfigurationService">
    // See here for details: https://stackoverflow.com/questions/10667689/wcf-concurrency-is-converted-from-multiple-to-single-thread
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class WcfConfigurationService : ICommonConfigurationService, IApplicationConfigurationService
    {
        /// <summary>
        /// Static because InstanceContextMode.PerCall discards each instance after its call, so an
        /// instance field would lose the flag at once. Inside this class it is only ever set to
        /// true, by SetIsRestartRequired after a successful service account change.
        /// IsRestartRequired reads it under m_IsRestartRequiredLock.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private static bool m_IsRestartRequired;

        #region ICommonConfigurationService Members


        public int? GetFreeTcpPort(string address)
        {
            // A parse failure gives null rather than an exception, so the caller must treat null
            // as "bad address", not as "no free port".
            if (!IPAddress.TryParse(address, out IPAddress ipAddress))
            {
                return null;
            }

            // The parsed address, not the raw string, is handed over, so the utility never sees
            // unparsed input.
            return CommunicationSetupUtilities.GetFreeTcpPort(CoreServices.ConnectivityManager, ipAddress);
        }


        // ReSharper disable once IdentifierTypo
        public UpnpRouter[] SearchUpnpRouters(int timeoutInSeconds, bool searchMultiple)
        {
            // Wait() can deadlock due to default synchronization context, so we need this.
            // Done here also as we responsible for the WCF call.
            // ReSharper disable once UnusedVariable
            using (var awaitWithoutSynchronizationContext = new AwaitWithoutSynchronizationContextHelper())
            {
                // The search runs asynchronously and should take about timeoutInSeconds. With
                // searchMultiple false the helper may stop after the first router it finds.
                Task<UpnpRouter[]> task = NatAccessWrapper.SearchUpnpDevicesAsync(timeoutInSeconds, searchMultiple);
                // Blocks this WCF worker thread until the search ends. A fault in the task
                // surfaces here as an AggregateException and propagates to the WCF caller.
                task.Wait();

                // The task has already completed after Wait, so Result returns at once without
                // blocking again.
                return task.Result;
            }
        }


        /// <summary>
        /// Only ClientCertificate is tested explicitly. Every other CertificateType value,
        /// including any member added later, falls through to the root certificate branch.
        /// </summary>
        public CertificateInfo GetCertificateInfo(CertificateType certificateType)
        {
            if (certificateType == CertificateType.ClientCertificate)
            {
                return CoreServices.CertificateManager.GetClientCertificateInfo();
            }
            else
            {
                // Root
                return CoreServices.CertificateManager.GetRootCertificateInfo();
            }
        }


        /// <summary>
        /// Reads the three certificate creation settings afresh on every call. Nothing is cached,
        /// so a value saved by SetCertificateCreationSettings shows up on the next call.
        /// </summary>
        public CertificateCreationSettingsData GetCertificateCreationSettings()
        {
            var result = new CertificateCreationSettingsData
            {
                IsAutoRenewalEnabled = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled), 
                AutoRenewalValidityInDays = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.CertificateCreation.AutoRenewalValidityInDays), 
                KeySize = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.CertificateCreation.KeySize)
            };

            // The returned object is a new snapshot, so changing it on the client does not affect
            // the stored settings until it is passed back to the setter.
            return result;
        }


        /// <summary>
        /// NotNull only informs analyzers, so the explicit check below is what actually rejects a
        /// null argument from a remote caller.
        /// </summary>
        public void SetCertificateCreationSettings([NotNull] CertificateCreationSettingsData certificateCreationSettings)
        {
            if (certificateCreationSettings == null)
            {
                // Throws before any setting is touched, so a null argument leaves the stored
                // settings unchanged.
                throw new ArgumentNullException(nameof(certificateCreationSettings));
            }

            // All three values are set before a single Save, so they are persisted together rather
            // than one by one.
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled, certificateCreationSettings.IsAutoRenewalEnabled);
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.CertificateCreation.AutoRenewalValidityInDays, certificateCreationSettings.AutoRenewalValidityInDays);
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.CertificateCreation.KeySize, certificateCreationSettings.KeySize);

            // This setter does not call RegisterDataModified, so polling clients see no newer
            // GetDataModifiedOn timestamp from this change.
            CoreServices.SettingsManager.Save();
        }


        /// <summary>
        /// Starts the renewal and returns without waiting. Clients follow it through
        /// GetCertificateRenewalResultType and may stop it with CancelRenewCertificate. All three
        /// calls go through the static RenewCertificateHelper, which is the shared state across
        /// per-call instances.
        /// </summary>
        public void StartRenewCertificate()
        {
            RenewCertificateHelper.StartRenewCertificateAsync(CoreServices.SettingsManager, CoreServices.CertificateManager, CoreServices.ApplicationAccessListenerRestarter);
        }


        /// <summary>
        /// Polling entry for the renewal started by StartRenewCertificate; it reads the state kept
        /// by RenewCertificateHelper.
        /// </summary>
        public CertificateRenewalResultType GetCertificateRenewalResultType()
        {
            return RenewCertificateHelper.GetCertificateRenewalResultType();
        }


        /// <summary>
        /// Cancels through the same static helper, so it affects a renewal started by any earlier
        /// call on any instance.
        /// </summary>
        public void CancelRenewCertificate()
        {
            RenewCertificateHelper.CancelRenewCertificate();
        }


        /// <summary>
        /// A client can compare this timestamp with the one it saw before and fetch the list again
        /// only when it has changed.
        /// </summary>
        public DateTime GetSuspiciousIpAddressesLastModifiedOn()
        {
            return CoreServices.AccessControlService.GetSuspiciousIpAddressesLastModifiedOn();
        }


        public IEnumerable<ConfigurationSuspiciousIpAddress> GetSuspiciousIpAddresses()
        {
            // ToArray builds the converted list now, while the call is running, so WCF serializes
            // a fixed array rather than a lazy query evaluated later.
            IEnumerable<ConfigurationSuspiciousIpAddress> result = (
                CoreServices.AccessControlService.GetSuspiciousIpAddresses().Select(a => a.CreateConfigurationSuspiciousIpAddress())).ToArray();

            return result;
        }


        public void ClearSuspiciousIpAddress(string address)
        {
            // Clearing an address changes shared data, so the modification timestamp is advanced
            // right after it.
            CoreServices.AccessControlService.ClearSuspiciousIpAddress(address);
            CoreServices.RegisterDataModified();
        }


        /// <summary>
        /// Returns the provider's current value as it is; nothing is computed here.
        /// </summary>
        public ServerAddressInfo GetServerAddressInfo()
        {
            return CoreServices.ServerAddressProvider.ServerAddressInfo;
        }


        public InstallApplicationResult InstallApplication(string applicationPackageFile, string uniqueApplicationName)
        {
            // The installer result is passed back unchanged. RegisterDataModified runs whether the
            // install succeeded or not.
            InstallApplicationResult result = CoreServices.Applications.InstallApplication(applicationPackageFile, uniqueApplicationName);
            CoreServices.RegisterDataModified();

            return result;
        }


        /// <summary>
        /// Lets a client obtain a name that does not collide with installed applications before it
        /// calls InstallApplication.
        /// </summary>
        public string GetUniqueApplicationName(string baseName)
        {
            return CoreServices.Applications.GetUniqueApplicationName(baseName);
        }


        public UpdateApplicationResultType UpdateApplication(string applicationGuid, string applicationPackageFile)
        {
            // Every update made through this service passes the fixed "<Admin>" string as the
            // second argument; the client cannot supply another value.
            UpdateApplicationResultType result = CoreServices.Applications.UpdateApplication(applicationGuid, "<Admin>", applicationPackageFile);
            CoreServices.RegisterDataModified();

            return result;
        }


        public bool UninstallApplication(string applicationGuid)
        {
            // The timestamp is advanced after the call even when the result is false.
            bool result = CoreServices.Applications.UninstallApplication(applicationGuid, false);
            CoreServices.RegisterDataModified();

            return result;
        }


        public string GetAdaptersDirectory()
        {
            // Returns the configured directory path; the path is not checked for existence here.
            return CoreServices.EnvironmentService.EndPointAdaptersDirectory;
        }


        public InstalledApplicationInfo[] GetInstalledApplications()
        {
            return CoreServices.Applications.GetInstalledApplications();
        }


        /// <summary>
        /// The method name keeps its spelling because it is part of the service contract, and
        /// renaming it would break clients.
        /// </summary>
        public DiagnosisApplicationErrorInfo[] GetDiagnsosisErrorsOfApplications()
        {
            return CoreServices.Applications.GetDiagnsosisErrorsOfApplications();
        }


        /// <summary>
        /// Returns the result of the requested action only. The cleanup uninstall that runs first
        /// for Install has no effect on the returned value.
        /// </summary>
        public ExcecuteCommunicationSetupActionResult ExcecuteCommunicationSetups(
            IEnumerable<CommunicationSetupType> setups, CommunicationSetupActionType action)
        {
            // Holding GlobalOperationLock makes uninstall, install and state update one unit with
            // respect to SetPort, SetNetworkAdapter, SetGatewayOperationMode and the login
            // setters. Without it, a port change could land between installing setups and
            // recomputing their states.
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // On install, also try removing all to cleanup old setups that remained to be present
                // - Possibly crossed over with Unified-E to HWI setup (would prevent the server from starting if we don't cleanup here!)
                // - Possibly removed manually by the user, leaving the server in a non-operable status
                // Uninstall ignores non-installed stuff.
                if (action == CommunicationSetupActionType.Install)
                {
                    // Before an Install, the same setups are uninstalled first to remove
                    // leftovers. The comment above says uninstall skips anything not present, so
                    // this step does no harm on a clean system. Its result is discarded.
                    CoreServices.CommunicationSetupManager.ExcecuteCommunicationSetups(CoreServices.ConnectivityManager, 
                        CoreServices.SettingsManager, setups, CommunicationSetupActionType.Uninstall, false);
                }

                // Runs the requested action. For Install this now runs on setups that were just
                // uninstalled.
                var result = CoreServices.CommunicationSetupManager.ExcecuteCommunicationSetups(
                    CoreServices.ConnectivityManager, CoreServices.SettingsManager, setups, action, false);
                // States are recomputed from the certificate GUID and port read at this moment,
                // inside the lock, so they match the setups just run.
                CommunicationSetupUtilities.UpdateStates(CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.CertificateGuid),
                    CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.PortNumber));

                CoreServices.RegisterDataModified();

                return result;
            }
        }


        /// <summary>
        /// Reports the manager's flag; GetCommunicationSetupsState uses the same flag as its first
        /// check.
        /// </summary>
        public bool AreCommunicationSetupsExecuted()
        {
            return CoreServices.CommunicationSetupManager.AreCommunicationSetupsExecuted;
        }


        public int GetPort()
        {
            // Read without the lock, so it may return the old port while SetPort is running in
            // parallel.
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.PortNumber);
        }


        public void SetPort(int newPort)
        {
            // Taken so that a port change cannot interleave with ExcecuteCommunicationSetups,
            // which reads the port inside the same lock.
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                AppTracer.WriteLine("New port = " + newPort);
                // Saves only on a real change. For example, if the stored port is 8080 and newPort
                // is 8080, nothing is written, but the timestamp below still advances.
                if (CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.PortNumber) != newPort)
                {
                    CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.PortNumber, newPort);
                    CoreServices.SettingsManager.Save();
                }

                // Called whether or not the port changed. This method restarts no listeners
                // itself.
                CoreServices.RegisterDataModified();
            }
        }


        public string GetManualPublicAddress()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.ManualPublicAddress);
        }


        /// <summary>
        /// Unlike SetPort, this setter takes no lock and always saves, even when the value is
        /// unchanged.
        /// </summary>
        public void SetManualPublicAddress(string newValue)
        {
            AppTracer.WriteLine("New value = " + newValue);

            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ManualPublicAddress, newValue);
            CoreServices.SettingsManager.Save();
            CoreServices.RegisterDataModified();
        }


        // connectivityState as ReadOnlyCollection<LocalNetworkConnectivityConfigurationState> is gone due to net 4.0 compability (dcom can't handle ReadOnlyCollection)
        public ServerConnectivityState GetServerConnectivityState()
        {
            // Returns the manager's current state object. The comment above explains why its type
            // avoids ReadOnlyCollection.
            return CoreServices.ConnectivityManager.ServerConnectivityState;
        }


        public InstallEndPointAdapterResult InstallEndPointAdapter(string endPointAdapterPackageFile)
        {
            // Installs from the package file and returns the adapter service's result directly,
            // without RegisterDataModified.
            return CoreServices.EndPointAdapterService.InstallAdapter(endPointAdapterPackageFile, false);
        }


        public bool UninstallEndPointAdapter(string adapterDirectory)
        {
            // Note that the boolean passed here is true, while InstallEndPointAdapter passes false
            // to its own call.
            return CoreServices.EndPointAdapterService.UninstallAdapter(adapterDirectory, true);
        }


        public GatewayOperationMode GetGatewayOperationMode()
        {
            // Read without GlobalOperationLock, like GetPort.
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.GatewayOperationMode);
        }


        public void SetGatewayOperationMode(GatewayOperationMode gatewayOperationMode)
        {
            // The mode change, the listener restart and the setup check all run under the global
            // lock, so no other network change can come between them.
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // Saved before the restart so that the restarted listeners read the new mode.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.GatewayOperationMode, gatewayOperationMode);
                CoreServices.SettingsManager.Save();
                // Restarts the listeners with the third flag set, which is the only Restart call
                // in this class that passes true there.
                CoreServices.ApplicationAccessListenerRestarter.Restart(false, false, true);
                // Runs after the restart; per the trailing comment it may restart the listeners a
                // second time when firewall rules need updating.
                CoreServices.CommunicationSetupWatcher.EnsureCommunicationSetupOkay(); // This may have to restart the listeners again itself, if it must update the firewall rules.

                CoreServices.RegisterDataModified();
            }
        }


        /// <summary>
        /// A null GUID clears the adapter selection. Otherwise the GUID is stored together with the
        /// adapter's current display name, if that adapter can be found.
        /// </summary>
        public void SetNetworkAdapter(Guid? networkAdapterGuid)
        {
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // Logs "null" explicitly so a cleared selection can be told apart from an empty
                // GUID in the trace.
                AppTracer.WriteLine("New adapter = " + (networkAdapterGuid.HasValue ? networkAdapterGuid.ToString() : "null"));

                // Stays null for a null argument, so the stored setting is cleared;
                // GetNetworkAdapter then returns null.
                string value = null;
                if (networkAdapterGuid.HasValue)
                {
                    value = networkAdapterGuid.Value.ToString();
                }

                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.NetworkAdapterGuid, value);
                // The display name is reset first, so an old name never stays attached to a new
                // GUID when the lookup below finds no match.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.NetworkAdapterDisplayName, "");

                if (networkAdapterGuid.HasValue)
                {
                    NetworkInterface[] networkInterfaces;
                    try
                    {
                        // Any failure to list interfaces is logged and treated as an empty list.
                        // The GUID is still saved, just with an empty display name.
                        networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().ToArray();
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                        networkInterfaces = new NetworkInterface[0];
                    }

                    // Takes the first interface whose Id, parsed as a GUID, equals the requested
                    // one.
                    NetworkInterface networkInterface = networkInterfaces.FirstOrDefault(a => Guid.Parse(a.Id) == networkAdapterGuid.Value);
                    if (networkInterface != null)
                    {
                        // Stores the name as it is now, so it can go stale if the adapter is
                        // renamed later. GetNetworkAdapter returns this stored name rather than a
                        // live one.
                        CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.NetworkAdapterDisplayName, networkInterface.Name);
                    }
                }

                // One Save persists both the GUID and the display name, whether the name was found
                // or left empty.
                CoreServices.SettingsManager.Save();
                CoreServices.RegisterDataModified();
            }
        }


        public NetworkAdapterInfo GetNetworkAdapter()
        {
            // An empty or null stored value means no adapter is selected.
            string rawNetworkAdapterGuid = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.NetworkAdapterGuid);
            // A non-empty value goes through Guid.Parse. SetNetworkAdapter writes values made by
            // Guid.ToString, which parse back to the same GUID.
            Guid? networkAdapterGuid = !string.IsNullOrEmpty(rawNetworkAdapterGuid) ? Guid.Parse(rawNetworkAdapterGuid) : (Guid?)null;

            string displayName = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.NetworkAdapterDisplayName);

            if (networkAdapterGuid.HasValue)
            {
                // The display name is the stored one, while IsActive is queried live from the
                // ConnectivityManager on each call.
                var result = new NetworkAdapterInfo()
                {
                    AdapterGuid = networkAdapterGuid.Value, 
                    DisplayName = displayName, 
                    IsActive = CoreServices.ConnectivityManager.IsAdapterActive(networkAdapterGuid.Value)
                };

                return result;
            }

            // Null tells the client that no adapter is selected, so every network adapter may be
            // used.
            return null;
        }


        public bool GetIsAutoStartedOnStartup()
        {
            // Returns the stored setting, which may differ from the real service startup type if
            // that was changed outside this service.
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.IsAutoStartedOnStartup);
        }


        public void SetIsAutoStartedOnStartup(bool newValue)
        {
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsAutoStartedOnStartup, newValue);
            // The setting is persisted first, and then ServiceHelper applies the startup behavior
            // to the Windows service.
            CoreServices.SettingsManager.Save();

            ServiceHelper.UpdateStartupBehavior(newValue);
            CoreServices.RegisterDataModified();
        }


        public IEnumerable<CommunicationSetupState> GetCommunicationSetupStates()
        {
            // Computed afresh from connectivity, gateway mode, port and certificate GUID;
            // GetCommunicationSetupsState builds the same list from the same inputs.
            var result = CommunicationSetupStatesCreator.GetCommunicationSetupStates(CoreServices.ConnectivityManager, GetGatewayOperationMode(), GetPort(),
                CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.CertificateGuid));

            return result;
        }


        // ReSharper disable once MethodNameNotMeaningful
        public void SetOnlineServerLogin(string serverName, string password, bool forceOverride)
        {
            // Under the global lock, so a login change cannot overlap communication setup or
            // network changes, which also restart or read listener state.
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // Only the server name and the flag are logged, never the password.
                AppTracer.WriteLine("New serverName = " + serverName + "; forceOverride = " + forceOverride.ToString(CultureInfo.InvariantCulture));

                // The password is stored after passing through SystemUtilities.GetProtectedText.
                // GetServerPassword reverses this with GetUnprotectedText using the same false
                // flag, so both calls must use the same flag value.
                string unprotectedPassword = SystemUtilities.GetProtectedText(password, false);

                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerName, serverName);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerPassword, unprotectedPassword);
                // Online login is stored as IsOfflineServerLogin false and IsHardwareBoundLicense
                // false. The offline setter stores true/false and the hardware-bound setter stores
                // true/true.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsOfflineServerLogin, false);

                // Fields from an earlier hardware-bound license are cleared so they cannot survive
                // into online mode.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsHardwareBoundLicense, false);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeyContent, null);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeySignature, null);

                CoreServices.SettingsManager.Save();
                // forceOverride is handed to the restart as its second flag. This is the only
                // login setter that lets the caller decide that flag.
                CoreServices.ApplicationAccessListenerRestarter.Restart(false, forceOverride, false);
                CoreServices.RegisterDataModified();
            }
        }


        // ReSharper disable once MethodNameNotMeaningful
        public void SetOfflineServerLogin(string licenseKey, string serverName)
        {
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // The stored password is left untouched in offline mode. Only the license key, the
                // name and the mode flags change.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerLicenseKey, licenseKey);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerName, serverName);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsOfflineServerLogin, true);

                // Hardware license fields are cleared so that switching from hardware-bound to
                // plain offline leaves no stale key content or signature.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsHardwareBoundLicense, false);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeyContent, null);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeySignature, null);

                CoreServices.SettingsManager.Save();
                // Listeners are restarted so that the new login takes effect, with all three flags
                // false.
                CoreServices.ApplicationAccessListenerRestarter.Restart(false, false, false);
                CoreServices.RegisterDataModified();
            }
        }


        // ReSharper disable once MethodNameNotMeaningful
        public void SetHardwareboundLicenseServerLogin(string licenseKey, string signature, string serverName)
        {
            lock (CommunicationSetupUtilities.GlobalOperationLock)
            {
                // The same key is stored both as ServerLicenseKey and, further below, as
                // HardwareLicenseKeyContent, so GetOfflineLicenseKey also returns it in
                // hardware-bound mode.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerLicenseKey, licenseKey);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.ServerName, serverName);
                // Hardware-bound mode counts as an offline login too, so GetIsOfflineServerLogin
                // returns true for it.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsOfflineServerLogin, true);

                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsHardwareBoundLicense, true);
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeyContent, licenseKey);
                // The signature is stored as given; nothing is checked here. Any check happens in
                // the components that read these settings.
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.HardwareLicenseKeySignature, signature);

                // All six values are written before one Save and the restart, so the listeners
                // start with a complete set.
                CoreServices.SettingsManager.Save();
                CoreServices.ApplicationAccessListenerRestarter.Restart(false, false, false);
                CoreServices.RegisterDataModified();
            }
        }


        public string GetHardwareId()
        {
            // The ID the client needs when requesting a hardware-bound license key.
            return CoreServices.LoginManager.HardwareId;
        }


        public HardwareLicenseInfo GetHardwareLicenseInfoOrNull()
        {
            // Null when the LoginManager has no hardware license information.
            return CoreServices.LoginManager.GetHardwareLicenseInfoOrNull();
        }


        public ServerLoginState GetServerLoginState()
        {
            return CoreServices.LoginManager.ServerLoginState;
        }


        public string GetOfflineLicenseKey()
        {
            // Despite the name, this returns the stored ServerLicenseKey in any mode, including
            // hardware-bound.
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.ServerLicenseKey);
        }


        public string GetServerId()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.ServerId);
        }


        public bool GetIsOfflineServerLogin()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.IsOfflineServerLogin);
        }


        public bool GetIsHardwareBoundLicense()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.IsHardwareBoundLicense);
        }


        public ServerIdentityPublisherState GetServerIdentityPublisherState()
        {
            return CoreServices.ServerIdentityPublisher.ServerIdentityPublisherState;
        }


        public ServerLicenseInfo GetServerLicenseInfo()
        {
            return CoreServices.LoginManager.ServerLicenseInfo;
        }


        public int GetAllUsersCount()
        {
            return CoreServices.Applications.AllUsersCount;
        }


        public ServerLicenseState GetServerLicenseState()
        {
            return CoreServices.LicenseStateManager.ServerLicenseState;
        }


        public string GetServerName()
        {
            // Prefers the fully qualified gateway name from the current license information. The
            // null-conditional yields null when no license information exists.
            string result = CoreServices.LoginManager.ServerLicenseInfo?.FullyQualifiedGatewayName;
            if (string.IsNullOrEmpty(result))
            {
                // Falls back to the stored name when the license gives none. For example, with no
                // license loaded, the name saved by a login setter is returned.
                result = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.ServerName);
            }

            return result;
        }


        public string GetServerPassword()
        {
            // The stored value is the protected form written by SetOnlineServerLogin.
            string result = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.ServerPassword);
            // Uses the same false flag as the protecting call, so the original text comes back.
            return SystemUtilities.GetUnprotectedText(result, false);
        }


        public ApplicationAccessListenerState GetApplicationAccessListenerState()
        {
            // Returns the listener's DisplayState as it is.
            return CoreServices.ApplicationAccessListener.DisplayState;
        }


        public CommunicationSetupsState GetCommunicationSetupsState()
        {
            // A manager that reports its setups as executed counts as success without computing
            // any states.
            if (CoreServices.CommunicationSetupManager.AreCommunicationSetupsExecuted)
            {
                return CommunicationSetupsState.Succeeded;
            }

            var communicationSetupStates = CommunicationSetupStatesCreator.GetCommunicationSetupStates(CoreServices.ConnectivityManager, GetGatewayOperationMode(), 
                GetPort(), CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.CertificateGuid));

            // An empty list also counts as success, because nothing needs installing. Otherwise
            // every setup must report IsInstalled.
            if (communicationSetupStates.Count == 0 || communicationSetupStates.All(a => a.IsInstalled))
            {
                return CommunicationSetupsState.Succeeded;
            }

            // Checked only when not all are installed. For example, three setups with two
            // installed and one installing give Installing, while two installed and one neither
            // installed nor installing give Failed.
            if (communicationSetupStates.Any(a => a.IsInstalling))
            {
                return CommunicationSetupsState.Installing;
            }

            return CommunicationSetupsState.Failed;
        }


        public AppTraceEntryList GetLatestTraces(int[] categories, int maxCount, long? lastId)
        {
            // Instance is null when no trace listener exists, and the client then receives null
            // instead of an empty list.
            AppTraceListener traceListener = AppTraceListener.Instance;
            if (traceListener is null)
            {
                return null;
            }

            // lastId lets a client fetch only traces newer than those it already has; filtering by
            // category and maxCount is done by the listener.
            return traceListener.GetLatestTraces(categories, maxCount, lastId);
        }


        public IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long? lastId)
        {
            AppTraceListener traceListener = AppTraceListener.Instance;
            if (traceListener is null)
            {
                return null;
            }

            // Same null handling as GetLatestTraces, but reads the history store of the listener.
            return traceListener.GetHistoryTraces(categories, maxCount, lastId);
        }


        public bool IsRestartRequired()
        {
            bool result;

            // The lock only guards the read of the static flag; the adapter service is queried
            // after the lock is released.
            lock (m_IsRestartRequiredLock)
            {
                result = m_IsRestartRequired;
            }

            // True if either source asks for a restart. The static flag never goes back to false
            // in this class, so after one account change this stays true.
            result |= CoreServices.EndPointAdapterService.IsRestartRequired();

            return result;
        }


        public ServiceAccountSettings GetServiceAccountSettings()
        {
            // Reads the stored settings. GetRunningServiceAccount reports the account the process
            // actually runs under, which may differ.
            var settings = new ServiceAccountSettings();
            settings.ServiceAccountType = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.ServiceAccount.ServiceAccountType);
            settings.UserName = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.ServiceAccount.UserName);
            settings.Domain = CoreServices.SettingsManager.GetSettingValue(ServiceSettings.ServiceAccount.Domain);

            try
            {
                // Decrypting the stored password may throw. The failure is logged and Password
                // keeps its default, so type, user and domain are still returned.
                settings.Password = SystemUtilities.GetUnprotectedText(CoreServices.SettingsManager.GetSettingValue(ServiceSettings.ServiceAccount.Password), false);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }


            return settings;
        }


        public bool IsRemoteInstallGranted()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.IsRemoteInstallGranted);
        }


        public void SetIsRemoteInstallGranted(bool isGranted)
        {
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.IsRemoteInstallGranted, isGranted);
            CoreServices.SettingsManager.Save();
            CoreServices.RegisterDataModified();
        }


        public ServiceAccountSettings GetRunningServiceAccount()
        {
            // Reads the identity of the running process, not the stored settings.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            var result = new ServiceAccountSettings();


            // Only the LocalSystem SID maps to LocalSystem. Every other account, including other
            // built-in accounts, is reported as UserOfDomain with its name split into domain and
            // user.
            if (identity.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
            {
                result.ServiceAccountType = ServiceAccountType.LocalSystem;
            }
            else
            {
                result.ServiceAccountType = ServiceAccountType.UserOfDomain;
                WindowsServiceLoginUtilitites.GetUserNameParts(identity.Name, out string domain, out string userName);
                result.UserName = userName;
                result.Domain = domain;
            }

            // The identity holds a Windows token handle, so it is disposed once its values have
            // been copied out.
            identity.Dispose();

            return result;
        }


        /// <summary>
        /// The Windows service is changed first. The settings are stored only when that succeeds,
        /// so a failed attempt leaves the stored account as it was. Every failure path logs and
        /// returns false.
        /// </summary>
        public bool SetServiceAccountSettings(ServiceAccountSettings settings)
        {
            if (settings.ServiceAccountType == ServiceAccountType.LocalSystem)
            {
                // LocalSystem needs no password, so null is passed. The fixed service name is the
                // service whose logon account is changed.
                bool isApplicationApplied = WindowsServiceLoginUtilitites.SetWindowsServiceAccount("Unified-E Service", @".\LocalSystem", null);
                if (!isApplicationApplied)
                {
                    AppTracer.WriteLine("Could not apply new service account for LocalSystem");
                    return false;
                }
            }
            else
            {
                // Built before logging so that the trace shows the exact name passed to the
                // service below.
                string fullAccountName = WindowsServiceLoginUtilitites.BuildServiceUserName(settings.Domain, settings.UserName);
                // Tracing is wrapped in try with an empty catch so that a logging failure can
                // never stop the account change. Null parts are logged as "<not available>".
                try
                {
                    string domain = settings.Domain ?? "<not available>";
                    string userName = settings.UserName ?? "<not available>";

                    AppTracer.WriteLine("Setting service account: Domain=" + domain + "; User=" + userName);
                    AppTracer.WriteLine("Full user path: " + fullAccountName);
                }
                catch (Exception)
                {}


                // Credentials are checked before the service is touched, so a wrong password
                // returns false without changing the service's logon account.
                if (!WindowsServiceLoginUtilitites.IsPasswordOkay(settings.Domain, settings.UserName, settings.Password))
                {
                    AppTracer.WriteLine("Domain, user, passoword not okay");
                    return false;
                }

                // Uses the combined account name built above and the plain password from the
                // request.
                bool isApplicationApplied = WindowsServiceLoginUtilitites.SetWindowsServiceAccount("Unified-E Service", fullAccountName, settings.Password);
                if (!isApplicationApplied)
                {
                    AppTracer.WriteLine("Could not apply new service account for " + fullAccountName);
                    return false;
                }
            }


            // Stored only after the service has accepted the account. For LocalSystem, Domain and
            // UserName are stored as given, even though they play no part there.
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.ServiceAccount.ServiceAccountType, settings.ServiceAccountType);
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.ServiceAccount.Domain, settings.Domain);
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.ServiceAccount.UserName, settings.UserName);
            // Stored in protected form. GetServiceAccountSettings reverses this with
            // GetUnprotectedText and the same false flag.
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.ServiceAccount.Password, SystemUtilities.GetProtectedText(settings.Password, false));
            CoreServices.SettingsManager.Save();
            // Sets the shared static flag, so IsRestartRequired returns true for every client from
            // now on.
            SetIsRestartRequired();

            CoreServices.RegisterDataModified();
            return true;
        }


        public long GetLatestTraceId()
        {
            AppTraceListener traceListener = AppTraceListener.Instance;
            if (traceListener is null)
            {
                // Returns -1 when no trace listener exists.
                return -1;
            }

            return traceListener.GetLatestTraceId();
        }


        public DateTime GetDataModifiedOn()
        {
            // The timestamp moved forward by each RegisterDataModified call in this class. Clients
            // poll it to decide whether to reload configuration data.
            return CoreServices.DataModifiedOn;
        }


        public void CreateDiagnosisReports()
        {
            // Passes null as its only argument; the helper decides what to do with that.
            DiagnosisHelper.CreateDiagnosisReports(null);
        }


        #endregion


        #region IApplicationConfigurationService Members

        /// <summary>
        /// Every per-application method starts with this same lookup by GUID string. Here a missing
        /// application causes a NotSupportedException.
        /// </summary>
        public void BlockClientRegistration(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            // Blocking goes through the application's RegistrationService; this method does not
            // call RegisterDataModified.
            applicationService.RegistrationService.BlockRegistrationViaAppManager();
        }


        /// <summary>
        /// The int? return comes straight from the registration service, so null is passed on
        /// unchanged to the client.
        /// </summary>
        public int? GetRemainingRegistrationTimeInSeconds(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            int? result = applicationService.RegistrationService.GetRemainingRegistrationTimeInSeconds();
            return result;
        }


        /// <summary>
        /// The result comes from the registration service; this method neither locks nor calls
        /// RegisterDataModified.
        /// </summary>
        public StartRegistrationProcessResult StartRegistrationProcess(string applicationGuid, string operatorDeviceName, UserManagementMode userManagementMode, string userRoleName)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            return applicationService.RegistrationService.StartRegistrationProcess(operatorDeviceName, userManagementMode, userRoleName);
        }


        /// <summary>
        /// Reads the registration state of the application found by the lookup; a missing
        /// application throws rather than returning a state.
        /// </summary>
        public RegistrationState GetRegistrationState(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            return applicationService.RegistrationService.GetRegistrationState();
        }


        /// <summary>
        /// Returns null when no user was last registered, and also when GetUser finds no user with
        /// the stored id.
        /// </summary>
        public ConfigurationUser GetLastRegisteredUser(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            int? userId = applicationService.RegistrationService.GetLastRegisteredUserId();
            if (userId.HasValue)
            {
                // Calls GetUser, which looks the application up a second time and converts the
                // user to its configuration form.
                return GetUser(applicationGuid, userId.Value);
            }

            return null;
        }


        /// <summary>
        /// Clears only the record of the last registered user; the user itself stays registered.
        /// </summary>
        public void ClearLastRegisteredUser(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            applicationService.RegistrationService.ClearLastRegisteredUserId();
            CoreServices.RegisterDataModified();
        }


        public void SetUserRole(string applicationGuid, int userId, string userRole)
        {
            // Lookup and role change happen under InstallerLock so that they cannot overlap an
            // install or another user change.
            lock (ApplicationServiceCollection.InstallerLock)
            {
                // A null or empty role is ignored. The method returns before the lookup, so a
                // missing application raises no error in this case and the timestamp is not
                // advanced.
                if (string.IsNullOrEmpty(userRole))
                {
                    return;
                }

                var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
                if (applicationService is null)
                {
                    throw new NotSupportedException("todo");
                }

                applicationService.RegistrationService.SetUserRole(userId, userRole);
            }

            // Advanced after the lock is released, once the role has been set.
            CoreServices.RegisterDataModified();
        }


        public ConfigurationUser GetUser(string applicationGuid, int id)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            User user = applicationService.RegistrationService.GetUser(id);
            // Null when the registration service has no user with this id; otherwise converted
            // with CreateConfigurationUser.
            return user?.CreateConfigurationUser();
        }


        public bool RemoveUser(string applicationGuid, int id)
        {
            // Same lock as SetUserRole, so a removal and a role change on the same user are
            // ordered.
            lock (ApplicationServiceCollection.InstallerLock)
            {
                var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
                if (applicationService is null)
                {
                    throw new NotSupportedException("todo");
                }

                bool result = applicationService.RegistrationService.RemoveUser(id);
                // Advanced inside the lock, even when the result is false.
                CoreServices.RegisterDataModified();

                return result;
            }
        }


        /// <summary>
        /// Only reading the Applications collection happens under InstallerLock; the
        /// per-application removals run after the lock is released.
        /// </summary>
        public bool RemoveAllUsers()
        {
            IEnumerable<ApplicationService> allApplications;

            lock (ApplicationServiceCollection.InstallerLock)
            {
                allApplications = CoreServices.Applications.Applications;
            }

            foreach (ApplicationService applicationService in allApplications)
            {
                RegistrationService registrationService = applicationService.RegistrationService;
                // Applications without a RegistrationService are skipped.
                if (registrationService != null)
                {
                    registrationService.RemoveAllUsers();
                }
            }

            CoreServices.RegisterDataModified();
            // Always returns true; the removal calls give back no result that is checked here.
            return true;
        }


        public ConfigurationUser[] GetAllUsers(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("todo");
            }

            // Each user is converted with CreateConfigurationUser into a new array, like GetUser
            // does for one user.
            return applicationService.RegistrationService.GetUsersList().Select(a => a.CreateConfigurationUser()).ToArray();
        }


        public string[] GetAllUserRoles(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Copied into an array so that a plain string array goes over the wire.
            return applicationService.RegistrationService.GetUserRolesList().ToArray();
        }


        public bool IsLocalUserManagementActivated(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The answer comes from the PresentationService, not the RegistrationService used by
            // the other user methods.
            return applicationService.PresentationService.IsLocalUserManagementActivated();
        }


        public ConfigurationEndPoint[] GetAllEndPoints(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Returns the end point list from the end point access service without changes.
            var result = applicationService.EndPointAccessService.GetConfigurationEndPoints();

            return result;
        }


        /// <summary>
        /// The data directory methods only combine AppDataDirectory with a fixed folder name and do
        /// not check that the folder exists.
        /// </summary>
        public string GetMessageArchivesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // For example, an AppDataDirectory of "Data" gives "Data" joined with
            // "MessageArchives" by the platform's separator.
            return Path.Combine(applicationService.AppDataDirectory, "MessageArchives");
        }


        public string GetCsvFilesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Same pattern with the fixed folder name "CsvFiles".
            var result = Path.Combine(applicationService.AppDataDirectory, "CsvFiles");

            return result;
        }


        public string GetRecordingFilesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Same pattern with the fixed folder name "Recordings".
            var result = Path.Combine(applicationService.AppDataDirectory, "Recordings");

            return result;
        }


        public string GetCsvRecordingsDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Same pattern with the fixed folder name "CsvRecordings".
            var result = Path.Combine(applicationService.AppDataDirectory, "CsvRecordings");

            return result;
        }


        public string GetRecipesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService is null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Same pattern with the fixed folder name "Recipes".
            var result = Path.Combine(applicationService.AppDataDirectory, "Recipes");

            return result;
        }


        /// <summary>
        /// Stores custom parameters for one end point under InstallerLock; ResetEndPointParameters
        /// undoes them.
        /// </summary>
        public void SetCustomEndPointParameters(string applicationGuid, string endPointName, string newAddress, NamedParameterData[] newParameters)
        {
            lock (ApplicationServiceCollection.InstallerLock)
            {
                var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
                if (applicationService == null)
                {
                    throw new NotSupportedException("todo");
                }

                // The plain address string is wrapped in StringEndPointParameterWrapper before it
                // is handed to the end point access service.
                applicationService.EndPointAccessService.SetCustomEndPointParameters(endPointName, new StringEndPointParameterWrapper(newAddress), newParameters);
            }

            // Advanced after the lock is released.
            CoreServices.RegisterDataModified();
        }


        /// <summary>
        /// Clears the custom parameters set through SetCustomEndPointParameters under the same
        /// lock.
        /// </summary>
        public void ResetEndPointParameters(string applicationGuid, string endPointName)
        {
            lock (ApplicationServiceCollection.InstallerLock)
            {
                var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
                if (applicationService == null)
                {
                    throw new NotSupportedException("todo");
                }

                applicationService.EndPointAccessService.ClearCustomEndPointParameters(endPointName);
            }

            CoreServices.RegisterDataModified();
        }


        /// <summary>
        /// Never throws. A missing application and any exception from the test both become an
        /// OperationResult with IsSucceeded false and a text.
        /// </summary>
        public OperationResult CheckConnection(string applicationGuid, string endPointName)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                return new OperationResult
                {
                    IsSucceeded = false, 
                    ResultText = "Application missing"
                };
            }

            try
            {
                // A completed test result is converted with ToOperationResult.
                return applicationService.EndPointAccessService.TestConnection(endPointName).ToOperationResult();
            }
            catch (Exception ex)
            {
                // The exception message becomes ResultText, so the client sees why the connection
                // test failed.
                return new OperationResult
                {
                    IsSucceeded = false, 
                    ResultText = ex.Message
                };
            }
        }


        /// <summary>
        /// Returns null for an unknown GUID instead of throwing, unlike most application methods.
        /// </summary>
        public InstalledApplicationInfo GetApplicationInfo(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                return null;
            }

            // The ApplicationInfoData object from the service is placed into the result.
            ApplicationInfoData info = applicationService.ApplicationInfo;
            info.CreatedOn = info.CreatedOn;
            // ApplicationGuid is the GUID's default string form; InstalledOn, InstalledBy and
            // UniqueApplicationName come from the service.
            var result = new InstalledApplicationInfo
            {
                ApplicationGuid = applicationService.ApplicationGuid.ToString(), 
                InstalledOn = applicationService.InstalledOn, 
                InstalledBy = applicationService.InstalledBy, 
                ApplicationInfo = info, 
                UniqueApplicationName = applicationService.UniqueApplicationName
            };

            return result;
        }


        public ApplicationInfoData GetApplicationInfoDataFromPackage(string packageFile)
        {
            // Reads the information straight from a package file through a static method, so
            // nothing has to be installed first.
            return ApplicationServiceCollection.GetApplicationInfoDataFromPackage(packageFile);
        }


        // ReSharper disable once UnusedMember.Local
        public void EnsureAlive()
        { }


        /// <summary>
        /// An unknown application gives an empty array, not an exception or null.
        /// </summary>
        public ConfigurationRecordingDataPoint[] GetAllRecordingDataPoints(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                return new ConfigurationRecordingDataPoint[0];
            }

            return applicationService.EndPointAccessService.GetRecordingDataPoints();
        }


        /// <summary>
        /// An unknown application gives null.
        /// </summary>
        public ConfigurationRecordingData GetRecordingDataPointValues(string applicationGuid, string recordingDataPointId)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                return null;
            }

            return applicationService.EndPointAccessService.GetRecordingDataPointValues(recordingDataPointId);
        }


        /// <summary>
        /// The only writer of the static flag. The lock pairs with the read in IsRestartRequired.
        /// </summary>
        private void SetIsRestartRequired()
        {
            lock (m_IsRestartRequiredLock)
            {
                m_IsRestartRequired = true;
            }
        }


        #endregion


        #region ICommonConfigurationService Members

        /// <summary>
        /// The path comes from CoreServices; nothing is created or checked here.
        /// </summary>
        public string GetLogsDirectory()
        {
            return CoreServices.GetLogsDirectory();
        }


        /// <summary>
        /// Null is a valid value and is stored as it is.
        /// </summary>
        public int? GetMaxLogHistoryInMonths()
        {
            return CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.MaxLogHistoryInMonths);
        }


        /// <summary>
        /// The value is persisted first and then applied to the running trace listener, so it takes
        /// effect without a restart.
        /// </summary>
        public void SetMaxLogHistoryInMonths(int? newValue)
        {
            CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.MaxLogHistoryInMonths, newValue);
            CoreServices.SettingsManager.Save();

            AppTraceListener.Instance.SetMaxHistoryInMonths(newValue);
            CoreServices.RegisterDataModified();
        }


        /// <summary>
        /// Checks credentials through the LoginManager without storing them; storing is done by
        /// SetOnlineServerLogin.
        /// </summary>
        public CheckLoginDataResultType CheckLoginData(string fulllyQualifiedGatewayName, string password)
        {
            var result = CoreServices.LoginManager.CheckLoginData(fulllyQualifiedGatewayName, password);
            return result;
        }

        
        /// <summary>
        /// Only defined for Relay mode. Any other mode throws inside the try block, so the catch
        /// logs it and the caller gets Error.
        /// </summary>
        public GatewayReachabilityViaMessagingServiceType GetGatewayReachabilityViaMessagingService()
        {
            try
            {
                // The mode is read afresh here, so a change made by SetGatewayOperationMode
                // applies to the next call.
                if (CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.GatewayOperationMode) != GatewayOperationMode.Relay)
                {
                    throw new NotSupportedException("Currently only supported for Relay");
                }

                // The URL may be null when no ApplicationAccessListener exists; that case is
                // passed on to the utility.
                string messagingServiceUrl = GetMessagingServiceUrl();
                // 5s - Higher timeout is not worth the waiting time.
                return CommunicationSetupUtilities.GetGatewayReachabilityViaMessagingService(messagingServiceUrl, 5000);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                // Every failure, including an unsupported mode, maps to Error, so the caller
                // cannot tell the causes apart.
                return GatewayReachabilityViaMessagingServiceType.Error;
            }
        }


        /// <summary>
        /// Only defined for direct internet mode. Relay mode throws inside the task, and like any
        /// other failure this ends as a logged exception and false.
        /// </summary>
        public bool IsDirectInternetReachableViaOnlineService()
        {
            try
            {
                using (var awaitWithoutSynchronizationContext = new AwaitWithoutSynchronizationContextHelper())
                {
                    // Reading credentials and the mode happens inside Task.Run, on a pool thread.
                    Task<bool> task = Task.Run(async () =>
                    {
                        // Gets the server name, ID and plain password for the online service
                        // check.
                        CoreServices.LoginManager.GetLoginCredentials(out string serverName, out string serverId, out string unprotectedServerPassword);

                        GatewayOperationMode operationMode =
                            CoreServices.SettingsManager.GetSettingValue(ServiceSettings.General.GatewayOperationMode);
                        if (operationMode == GatewayOperationMode.Relay)
                        {
                            throw new NotSupportedException("Only supported for internet direct");
                        }

                        // 5s - Higher timeout is not worth the waiting time.
                        return await CommunicationSetupUtilities.IsDirectInternetReachableViaOnlineServiceAsync(serverName, serverId, unprotectedServerPassword, 5000);
                    });

                    // The helper waits for the task without the synchronization context, so the
                    // blocking wait cannot deadlock.
                    awaitWithoutSynchronizationContext.Await(task);
                    
                    // Read after the wait. A faulted task throws here, and the catch below maps
                    // that to false.
                    return task.Result;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                // False is the result both for an unreachable server and for any error, Relay mode
                // included.
                return false;
            }
        }


        public string GetMessagingServiceUrl()
        {
            // Null when no ApplicationAccessListener exists.
            // GetGatewayReachabilityViaMessagingService uses this same value.
            return CoreServices.ApplicationAccessListener?.GetMessagingServiceUrl();
        }


        public string GetOnlineServiceApiUrl()
        {
            // Appends "api/" to the client's default base address. For example, a base of "X/"
            // gives "X/api/".
            return BrideVik.Web.ApiClient.WebServiceClientBase.DefaultBaseAddress + "api/";
        }


        /// <summary>
        /// Like the other online checks, it waits at most 5000 ms.
        /// </summary>
        public bool IsOnlineServiceApiReachable()
        {
            // 5s - Higher timeout is not worth the waiting time.
            return CommunicationSetupUtilities.IsOnlineServiceApiReachable(5000);
        }


        #endregion ICommonConfigurationService Members


        #region IApplicationConfigurationService Members

        /// <summary>
        /// The email and CSV settings methods below take neither InstallerLock nor call
        /// RegisterDataModified, unlike the end point parameter setters.
        /// </summary>
        public MessageEmailsSettingsData GetMessageEmailsSettings(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Returns the message email settings held by the end point access service.
            return applicationService.EndPointAccessService.GetMessageEmailsSettings();
        }


        /// <summary>
        /// Passes the settings on without checking them here.
        /// </summary>
        public void SetMessageEmailsSettings(string applicationGuid, MessageEmailsSettingsData settings)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Writes the settings without advancing the modification timestamp.
            applicationService.EndPointAccessService.SetMessageEmailsSettings(settings);
        }


        /// <summary>
        /// Returns the CSV culture settings for messages.
        /// </summary>
        public MessageCsvCultureSettingsData GetMessageCsvCultureSettings(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The value comes from the end point access service as it is.
            return applicationService.EndPointAccessService.GetMessageCsvCultureSettings();
        }


        /// <summary>
        /// Stores the message CSV culture settings as given.
        /// </summary>
        public void SetMessageCsvCultureSettings(string applicationGuid, MessageCsvCultureSettingsData settings)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // No lock and no timestamp update, like the email setter.
            applicationService.EndPointAccessService.SetMessageCsvCultureSettings(settings);
        }


        /// <summary>
        /// Recording CSV culture settings are kept apart from the message CSV settings.
        /// </summary>
        public RecordingCsvCultureSettingsData GetRecordingCsvCultureSettings(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Returns the recording CSV culture settings held by the end point access service.
            return applicationService.EndPointAccessService.GetRecordingCsvCultureSettings();
        }


        /// <summary>
        /// Stores the recording CSV culture settings as given.
        /// </summary>
        public void SetRecordingCsvCultureSettings(string applicationGuid, RecordingCsvCultureSettingsData settings)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // No lock and no timestamp update.
            applicationService.EndPointAccessService.SetRecordingCsvCultureSettings(settings);
        }


        /// <summary>
        /// Languages come from the PresentationService of the application.
        /// </summary>
        public LanguageInfo[] GetSupportedLanguages(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The array from the presentation service is returned unchanged.
            return applicationService.PresentationService.GetSupportedLanguages();
        }


        /// <summary>
        /// The boolean result comes from the end point access service; a missing application throws
        /// rather than returning false.
        /// </summary>
        public bool ClearMessageArchivesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // This clears the archive folder that GetMessageArchivesDirectory returns.
            return applicationService.EndPointAccessService.ClearMessageArchivesDirectory();
        }


        /// <summary>
        /// Same pattern as ClearMessageArchivesDirectory, for the CSV files folder.
        /// </summary>
        public bool ClearCsvFilesDirectory(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The result is passed on unchanged.
            return applicationService.EndPointAccessService.ClearCsvFilesDirectory();
        }


        /// <summary>
        /// Uses the settings from the request, not the stored ones, so a client can test before
        /// saving.
        /// </summary>
        public string TestSendMessageEmail(string applicationGuid, MessageEmailsSettingsData settings, string emailAddress)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The returned string is whatever the end point access service reports for the test
            // send.
            return applicationService.EndPointAccessService.TestSendMessageEmail(settings, emailAddress);
        }


        /// <summary>
        /// A request for end points goes to the EndPointAccessService, while operator devices go to
        /// the RegistrationService and services go to the application service itself.
        /// </summary>
        public EndPointDiagnosisData[] GetEndPointDiagnosisDatas(string applicationGuid, string[] requestedEndPoints, bool statusPropertiesOnly)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // statusPropertiesOnly is passed on, so the service can return a smaller data set.
            return applicationService.EndPointAccessService.GetEndPointDiagnosisDatas(requestedEndPoints, statusPropertiesOnly);
        }


        /// <summary>
        /// Diagnosis for operator devices comes from the RegistrationService.
        /// </summary>
        public OperatorDeviceDiagnosisData[] GetOperatorDeviceDiagnosisDatas(string applicationGuid, string[] requestedOperatorDevices, bool statusPropertiesOnly)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The requested names and the flag are passed on unchanged.
            return applicationService.RegistrationService.GetOperatorDeviceDiagnosisDatas(requestedOperatorDevices, statusPropertiesOnly);
        }


        /// <summary>
        /// Service diagnosis is answered by the application service itself.
        /// </summary>
        public ServiceDiagnosisData[] GetServiceDiagnosisDatas(string applicationGuid, string[] requestedServices, bool statusPropertiesOnly)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // Same argument pattern as the end point and operator device variants.
            return applicationService.GetServiceDiagnosisDatas(requestedServices, statusPropertiesOnly);
        }


        /// <summary>
        /// The object type arrives as an int on the wire and is cast to DiagnosisObjectType.
        /// </summary>
        public void ClearDiagnosisData(string applicationGuid, int diagnosisObjectType, string diagnosisObjectName)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // An enum cast performs no range check, so an int that matches no defined member is
            // passed on as it is.
            applicationService.ClearDiagnosisData((DiagnosisObjectType)diagnosisObjectType, diagnosisObjectName);
        }

        /// <summary>
        /// Resets the application's active diagnosis errors.
        /// </summary>
        public void ConfirmActiveDiagnosisErrors(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // After this call, GetActiveDiagnosisErrorLogItems reflects the reset.
            applicationService.ResetActiveDiagnosisErrors();
        }

        /// <summary>
        /// Returns the current active errors; ConfirmActiveDiagnosisErrors resets them.
        /// </summary>
        public IEnumerable<DiagnosisErrorLogItemData> GetActiveDiagnosisErrorLogItems(string applicationGuid)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The sequence is returned as the application service gives it.
            return applicationService.GetActiveDiagnosisErrors();
        }

        /// <summary>
        /// With idsLargerThan null, all archived items are requested; with a value, only items
        /// whose IDs are larger, so a client can fetch only new entries.
        /// </summary>
        public IEnumerable<DiagnosisErrorLogItemData> GetArchivedDiagnosisErrorLogItems(string applicationGuid, long? idsLargerThan = null)
        {
            var applicationService = CoreServices.Applications.GetApplication(applicationGuid);
            if (applicationService == null)
            {
                throw new NotSupportedException("Application not found");
            }

            // The filter value is passed straight to the application service.
            return applicationService.GetArchivedDiagnosisErrors(idsLargerThan);
        }


        #endregion IApplicationConfigurationService Members


        /// <summary>
        /// Static and readonly so that every per-call instance locks on the same object; an
        /// instance lock would guard nothing across calls.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private static readonly object m_IsRestartRequiredLock = new object();
    }
}
