/*
 * Runs a chosen set of communication setups for an install or another action, then keeps the
 * certificate GUID setting and the listener in step with the outcome. Settings are read first and
 * a certificate GUID is picked. The work is then done either in this process or through an
 * administrator command. Afterwards the GUID setting is updated for certificate setups, and
 * CoreServices is asked to restart the application access listener. A lock on the instance
 * serializes calls, and AreCommunicationSetupsExecuted shows that a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup
{
    public sealed class CommunicationSetupManager
    {
        /// <summary>
        /// True only while ExcecuteCommunicationSetups is running; the finally block resets it even
        /// when a step throws.
        /// </summary>
        public bool AreCommunicationSetupsExecuted { get; set; }

        public ExcecuteCommunicationSetupActionResult ExcecuteCommunicationSetups(ConnectivityManager connectivityManager, SettingsManager settingsManager, IEnumerable<CommunicationSetupType> setups, CommunicationSetupActionType action, bool forceNewProcess = false)
        {
            lock (this)
            {
                var port = settingsManager.GetSettingValue<int>(ServiceSettings.General.PortNumber);
                var operationMode = settingsManager.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
                var ipAddress = CoreServices.ServerAddressProvider?.ServerAddressInfo?.LocalIpAddress;
                var currentCertificateGuid = settingsManager.GetSettingValue<string>(ServiceSettings.General.CertificateGuid);

                // A fresh GUID is made only when a certificate is being installed; every other
                // call keeps the stored one. Example: setups {Certificate, PortFirewallException}
                // with Install yield a new GUID, while the same setups with any other action reuse
                // the current value.
                var certificateGuid = (setups.Contains(CommunicationSetupType.Certificate) && action == CommunicationSetupActionType.Install) ? Guid.NewGuid().ToString() : currentCertificateGuid;

                try
                {
                    AreCommunicationSetupsExecuted = true;
                    ExcecuteCommunicationSetupActionResult result;
                    // In-process execution needs an administrator process and forceNewProcess
                    // false. Otherwise the setups run through an administrator command that
                    // reports only success or failure, so the result carries nothing more than
                    // Succeeded.
                    if (SystemUtilities.IsAdministrator() && !forceNewProcess)
                    {
                        var keySize = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.KeySize);
                        var autoRenewal = settingsManager.GetSettingValue<bool>(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled);
                        var autoRenewedCertValidityInDays = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.AutoRenewalValidityInDays);
                        var validInDays = CertificateUtilities.GetMaxValidInDays(autoRenewal, autoRenewedCertValidityInDays);

                        result = CommunicationSetupUtilities.ExcecuteCommunicationSetups(connectivityManager, port, ipAddress, operationMode, certificateGuid, keySize, validInDays, setups, action);
                    }
                    else
                    {
                        var parameters = CommunicationSetupUtilities.BuildSetupCommunicationParameters(setups, action, port, ipAddress, operationMode, certificateGuid);
                        var commandResult = CommunicationSetupUtilities.TryAdministratorCmd(CommunicationSetupUtilities.AdminCmdType.ExcecuteCommunicationSetups, parameters);
                        result = new ExcecuteCommunicationSetupActionResult
                        {
                            Succeeded = commandResult
                        };

                        // Settings are re-read from their store after the command has run and
                        // before the GUID is written below.
                        settingsManager.Reload();
                    }

                    // For an install, the new GUID is stored only if certificates under it are
                    // found, so a failed install keeps the previous GUID. Any other action on the
                    // certificate setup clears the setting to null.
                    if (setups.Contains(CommunicationSetupType.Certificate) && (action != CommunicationSetupActionType.Install || CommunicationSetupUtilities.AreCertificatesIntalled(certificateGuid)))
                    {
                        var certGuid = action == CommunicationSetupActionType.Install ? certificateGuid : null;
                        settingsManager.SetSettingValue<string>(ServiceSettings.General.CertificateGuid, certGuid);
                        settingsManager.Save();
                    }

                    // The listener restart is requested whatever the result, while this lock is
                    // still held.
                    CoreServices.ApplicationAccessListenerRestarter.Restart();
                    return result;
                }
                finally
                {
                    AreCommunicationSetupsExecuted = false;
                }
            }
        }
    }
}
