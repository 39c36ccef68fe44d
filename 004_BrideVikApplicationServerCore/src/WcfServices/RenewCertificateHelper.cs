/*
 * Renews the HTTPS certificate in the background and reports progress through one shared state
 * value. IsAutoRenewalDue decides whether a renewal should start. StartRenewCertificateAsync
 * cancels any earlier run, marks the state RenewingActive and queues a task. That task creates a
 * certificate, saves its GUID to settings, rebinds the port and removes the old certificate.
 * GetCertificateRenewalResultType reads the state, and CancelRenewCertificate stops the current
 * run. m_CancellationLock guards the cancellation source, while m_Lock lets only one background
 * run perform the renewal steps at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Settings;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    public static class RenewCertificateHelper
    {
        /// <summary>
        /// Whether certificate auto-renewal shall be started.
        /// </summary>
        /// <param name="settingsManager"></param>
        /// <param name="certificateManager"></param>
        /// <returns>Whether certificate auto-renewal shall be started.</returns>
        public static bool IsAutoRenewalDue([NotNull]SettingsManager settingsManager, [NotNull]CertificateManager certificateManager)
        {
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            if (certificateManager == null) throw new ArgumentNullException("certificateManager");

            // When auto-renewal is disabled, renewal is never due, whatever the certificate's age.
            if (!settingsManager.GetSettingValue<bool>(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled)) return false;

            // if renewal is already in progress; indicate no due
            if (m_CertificateRenewalResultType == CertificateRenewalResultType.RenewingActive) return false;

            var clientCertificate = certificateManager.GetClientCertificate();
            if (clientCertificate != null)
            {
                // Both times are compared in UTC. If NotAfter is 12 hours ahead, this gives 0.5
                // days and renewal is due. At 36 hours it gives 1.5 days and renewal is not due.
                // An already expired certificate gives a negative value, which is also due.
                var validityRemainingText = (clientCertificate.NotAfter.ToUniversalTime() - DateTime.UtcNow).TotalDays;
                if (validityRemainingText < 1)
                {
                    return true;
                }
            }

            // When no client certificate is found, renewal is not due either.
            return false;
        }

        public static void StartRenewCertificateAsync(
            [NotNull]SettingsManager settingsManager,
            [NotNull]CertificateManager certificateManager,
            [NotNull]WcfApplicationAccessListenerRestarter applicationAccessListenerRestarter)
        {
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            if (certificateManager == null) throw new ArgumentNullException("certificateManager");
            if (applicationAccessListenerRestarter == null) throw new ArgumentNullException("applicationAccessListenerRestarter");

            CancellationToken cancellationToken;
            CancellationTokenSource cancellationTokenSource;
            lock (m_CancellationLock)
            {
                // Cancelling inside the same lock means the previous run's source is cancelled and
                // disposed before the new one replaces it, so at most one source is live at a
                // time.
                CancelRenewCertificate();
                m_CancellationTokenSource = new CancellationTokenSource();
                // The task keeps local copies so it can check its own token and later tell whether
                // the field still holds its source.
                cancellationTokenSource = m_CancellationTokenSource;
                cancellationToken = m_CancellationTokenSource.Token;
            }

            // These settings are read on the calling thread before the task starts, so the run
            // uses the values current at the moment of the call.
            int keyStrength = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.KeySize);
            bool isAutoRenewalEnabled = settingsManager.GetSettingValue<bool>(ServiceSettings.CertificateCreation.IsAutoRenewalEnabled);
            int autoRenewalValidityInDays = settingsManager.GetSettingValue<int>(ServiceSettings.CertificateCreation.AutoRenewalValidityInDays);
            int maxValidInDays = CertificateUtilities.GetMaxValidInDays(isAutoRenewalEnabled, autoRenewalValidityInDays);

            // This is set after the cancel, which marked any earlier run Failed, so the state now
            // describes this run. While it holds, IsAutoRenewalDue returns false.
            m_CertificateRenewalResultType = CertificateRenewalResultType.RenewingActive;

            // run in background without awaiting for asynchronous result
            Task.Run(() =>
            {
                try
                {
                    // A newer start cancels this run's token but its own task waits here until
                    // this run leaves the lock, so renewal steps of two runs never overlap.
                    lock (m_Lock)
                    {
                        // The old GUID is read before the new one is saved, so its certificate can
                        // still be removed afterwards.
                        string certificateGuidOld = settingsManager.GetSettingValue<string>(ServiceSettings.General.CertificateGuid);
                        int portNumber = settingsManager.GetSettingValue<int>(ServiceSettings.General.PortNumber);

                        string certificateGuidNew = Guid.NewGuid().ToString();
                        try
                        {
                            var certificateNew =
                                CertificateCreator.CreateAndAddCertificatesForHttps(certificateGuidNew, keyStrength, maxValidInDays);
                            if (certificateNew == null)
                            {
                                // Returning here leaves Failed in place, because the finally block
                                // does not override Failed.
                                m_CertificateRenewalResultType = CertificateRenewalResultType.Failed;
                                return;
                            }
                        }
                        catch (Exception exception)
                        {
                            AppTracer.WriteLine(exception);
                            m_CertificateRenewalResultType = CertificateRenewalResultType.Failed;
                            return;
                        }

                        // A cancel that arrives during certificate creation stops the run before
                        // any setting changes. After this check the token is consulted only at the
                        // bind step and in the catch and finally blocks, so the later steps run to
                        // the end.
                        if (cancellationToken.IsCancellationRequested) return;

                        // save new certificate setting so that it is used after restarting the server
                        settingsManager.SetSettingValue(ServiceSettings.General.CertificateGuid, certificateGuidNew);
                        settingsManager.Save();

                        // enforce using the new certificate right away
                        var newClientCertificate = certificateManager.GetClientCertificate();
                        // If the new certificate cannot be found, the rebinding and the removal of
                        // the old certificate are skipped, although the new GUID has already been
                        // saved.
                        if (newClientCertificate != null)
                        {
                            // stop service
                            applicationAccessListenerRestarter.Restart(true, false, false);

                            // update port
                            CommunicationSetupUtilities.UnbindCertificateFromPort(portNumber);

                            // A failed bind marks Failed only when the run is not cancelled. In
                            // either case execution continues, and the old certificate is still
                            // removed.
                            if (!CommunicationSetupUtilities.BindCertificateToPort(newClientCertificate.Thumbprint, portNumber)
                                && !cancellationToken.IsCancellationRequested)
                            {
                                m_CertificateRenewalResultType = CertificateRenewalResultType.Failed;
                            }

                            // remove old certificate
                            CertificateUtilities.RemoveFromStore(certificateGuidOld);

                            // renew certificate trust
                            CommunicationSetupUtilities.UpdateCertificates(newClientCertificate.Thumbprint);
                        }

                        CommunicationSetupUtilities.UpdateCertificates(certificateGuidNew);

                        // cleanup
                        lock (m_CancellationLock)
                        {
                            // Reference comparison: if a newer start has already replaced the
                            // field, that source is left untouched, and only this run's own source
                            // is disposed.
                            if (m_CancellationTokenSource == cancellationTokenSource)
                            {
                                m_CancellationTokenSource.Dispose();
                                m_CancellationTokenSource = null;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    AppTracer.WriteLine(exception);
                    // An exception in a cancelled run does not set Failed, so the state stays as
                    // the cancel or the newer start left it.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        m_CertificateRenewalResultType = CertificateRenewalResultType.Failed;
                    }
                }
                finally
                {
                    // A cancelled run leaves the state to the cancel or the newer start; Failed,
                    // set by a failed step or an exception, is never replaced; every other finish
                    // reports Successful.
                    if (!cancellationToken.IsCancellationRequested
                        && (m_CertificateRenewalResultType != CertificateRenewalResultType.Failed)) // do not override result state
                    {
                        m_CertificateRenewalResultType = CertificateRenewalResultType.Succeeded;
                    }
                }
            });
        }

        /// <summary>
        /// Gets type for this instance
        /// </summary>
        /// <returns></returns>
        public static CertificateRenewalResultType GetCertificateRenewalResultType()
        {
            // Read without a lock. The field is volatile, so the latest written value is seen.
            return m_CertificateRenewalResultType;
        }

        /// <summary>
        /// Cancels a running certificate renewal
        /// </summary>
        public static void CancelRenewCertificate()
        {
            // Cancels and disposes the current source, then clears the field so no later code uses
            // a disposed source. A cancelled run reports Failed, unless a new start follows.
            lock (m_CancellationLock)
            {
                var cts = m_CancellationTokenSource;
                if (cts != null)
                {
                    try
                    {
                        // Set before cancelling, so a run stopped by this call reports Failed. A
                        // start that follows overwrites it with RenewingActive.
                        m_CertificateRenewalResultType = CertificateRenewalResultType.Failed;
                        cts.Cancel();
                        cts.Dispose();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                // Cleared even when Cancel or Dispose throws, because those exceptions are
                // swallowed above.
                m_CancellationTokenSource = null;
            }
        }

        #region Fields

        /// <summary>
        /// The background task holds this for its whole renewal, which serialises runs.
        /// </summary>
        private static readonly object m_Lock = new object();

        // indicates whether a certificate renewal is currently running
        private static volatile CertificateRenewalResultType m_CertificateRenewalResultType;

        // allows to cancel a running certificate renewal
        private static readonly object m_CancellationLock = new object();
        /// <summary>
        /// Volatile because the task reads and clears it on another thread. Every write happens
        /// under m_CancellationLock.
        /// </summary>
        private static volatile CancellationTokenSource m_CancellationTokenSource;

        #endregion
    }
}
