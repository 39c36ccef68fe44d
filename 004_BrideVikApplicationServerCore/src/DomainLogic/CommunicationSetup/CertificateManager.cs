/*
 * Keeps cached summaries of the certificates named by the certificate GUID setting, and hands out
 * the client certificate itself on demand. The constructor subscribes to the setting's change
 * notification and fills the cache. Every later change of Value rebuilds the cache through
 * ResetCertificateData. The two info getters return the cached objects, while GetClientCertificate
 * looks the certificate up in the personal store on each call. All reads and the rebuild share one
 * lock on the instance, so a getter never sees a half-reset state. Dispose only detaches the
 * handler.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Settings;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup
{
    public sealed class CertificateManager : IDisposable
    {
        /// <summary>
        /// Summary of the certificate found in the My store under the configured GUID. It is null
        /// when the setting is empty or no certificate matches; m_RootCertificateInfo follows the
        /// same rule for the Root store.
        /// </summary>
        private CertificateInfo m_ClientCertificateInfo;
        private CertificateInfo m_RootCertificateInfo;
        /// <summary>
        /// GUID actually used for lookups, copied from the setting only when it is non-empty; while
        /// it is null, GetClientCertificate returns null.
        /// </summary>
        private string m_CertificateGuid;
        private volatile SettingValue m_CertificateGuidSettingValue;

        public CertificateManager([NotNull] SettingsManager settingsManager)
        {
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            m_CertificateGuidSettingValue = settingsManager.GetSettingObject<string>(ServiceSettings.General.CertificateGuid);
            // The handler stays attached until Dispose. ResetCertificateData then runs once so the
            // getters have data before any change arrives.
            m_CertificateGuidSettingValue.PropertyChanged += M_CertificateGuid_PropertyChanged;
            ResetCertificateData();
        }

        public void Dispose()
        {
            m_CertificateGuidSettingValue.PropertyChanged -= M_CertificateGuid_PropertyChanged;
        }

        public CertificateInfo GetClientCertificateInfo()
        {
            lock (this)
            {
                return m_ClientCertificateInfo;
            }
        }

        public CertificateInfo GetRootCertificateInfo()
        {
            lock (this)
            {
                return m_RootCertificateInfo;
            }
        }

        /// <summary>
        /// Unlike the cached info objects, a new certificate is fetched from the My store on every
        /// call, and the manager keeps no reference to it. An empty GUID gives null, and so does a
        /// lookup exception, which is traced.
        /// </summary>
        public X509Certificate2 GetClientCertificate()
        {
            lock(this)
            {
                if (string.IsNullOrEmpty(m_CertificateGuid))
                {
                    return null;
                }

                try
                {
                    return CertificateUtilities.GetX509Certificate2(m_CertificateGuid, StoreName.My);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }

                return null;
            }
        }

        private void M_CertificateGuid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the setting's Value property reload the data; other property
            // notifications are ignored.
            if (e.PropertyName == "Value")
            {
                ResetCertificateData();
            }
        }

        private void ResetCertificateData()
        {
            lock (this)
            {
                // Clearing all three fields first means an empty setting, or a certificate missing
                // from one store, leaves the matching value null instead of keeping data from the
                // previous GUID.
                m_ClientCertificateInfo = null;
                m_RootCertificateInfo = null;
                m_CertificateGuid = null;

                var certificateGuid = m_CertificateGuidSettingValue.Value;
                if (string.IsNullOrEmpty(certificateGuid))
                {
                    return;
                }
                m_CertificateGuid = certificateGuid;

                // Only the extracted info is kept; the certificate object is disposed right after,
                // and a failing Dispose is only traced. Exceptions from GetX509Certificate2 itself
                // are not caught here and reach the caller, which is the constructor or the change
                // handler.
                var myStoreCertificate = CertificateUtilities.GetX509Certificate2(certificateGuid, StoreName.My);
                if (myStoreCertificate != null)
                {
                    m_ClientCertificateInfo = CertificateUtilities.GetCertificateInfo(myStoreCertificate);
                    try
                    {
                        myStoreCertificate.Dispose();
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(e);
                    }
                }

                var rootStoreCertificate = CertificateUtilities.GetX509Certificate2(certificateGuid, StoreName.Root);
                if (rootStoreCertificate != null)
                {
                    m_RootCertificateInfo = CertificateUtilities.GetCertificateInfo(rootStoreCertificate);
                    try
                    {
                        rootStoreCertificate.Dispose();
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(e);
                    }
                }
            }
        }
    }
}
