/*
 * Provides the certificate helpers shared by creation and lookup. Subject names are built from one
 * fixed base, an optional " Root" suffix and a GUID in parentheses, so the root and client names
 * for a GUID differ only by that suffix. Adds and removes work on LocalMachine stores; errors are
 * traced and swallowed, and a failed add returns false. Lookups search by subject name and return
 * the first match. GetCertificateInfo maps a certificate into a CertificateInfo with UTC validity
 * times.
 */
using System;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate
{
    public static class CertificateUtilities
    {
        private const string m_RootSubjectNameExtension = " Root";
        private const string m_CertificateBaseSubjectName = "Unified-E Server";

        #region public members

        /// <summary>
        /// When auto renewal is enabled the caller's value is returned unchanged. Otherwise the
        /// result is the number of days to the same instant 50 years ahead, which is 18262 or 18263
        /// depending on how many leap days the span holds.
        /// </summary>
        public static int GetMaxValidInDays(bool isAutoRenewalEnabled, int autoRenewalValidityInDays)
        {
            int result = autoRenewalValidityInDays;
            
            if (!isAutoRenewalEnabled)
            {
                DateTime now = DateTime.UtcNow;
                // UtcNow is read a second time, but the difference is far below one day, and the
                // int cast truncates the fractional part.
                result = (int)(DateTime.UtcNow.AddYears(50) - now).TotalDays;
            }

            return result;
        }

        /// <summary>
        /// For GUID text "g" this gives the base name followed by " (g)"; the root variant below
        /// inserts " Root" before the parenthesis.
        /// </summary>
        public static string GetFullClientCertificateSubjectName(string guid)
        {
            return m_CertificateBaseSubjectName + " (" + guid + ")";
        }

        public static string GetFullRootCertificateSubjectName(string guid)
        {
            return m_CertificateBaseSubjectName + m_RootSubjectNameExtension + " (" + guid + ")";
        }

        /// <summary>
        /// A null or empty GUID does nothing. Otherwise the client certificate is removed from
        /// Personal and the root from Trusted Root, both in LocalMachine.
        /// </summary>
        public static void RemoveFromStore(string certificateGuid)
        {
            if (string.IsNullOrEmpty(certificateGuid))
            {
                return;
            }

            RemoveFromStore(GetFullClientCertificateSubjectName(certificateGuid), StoreName.My, StoreLocation.LocalMachine);
            RemoveFromStore(GetFullRootCertificateSubjectName(certificateGuid), StoreName.Root, StoreLocation.LocalMachine);
        }

        /// <summary>
        /// A null certificate throws instead of returning false; any exception while opening or
        /// adding is traced and reported as false.
        /// </summary>
        public static bool AddCertToStore([NotNull] X509Certificate2 cert, StoreName st, StoreLocation sl)
        {
            if (cert == null)
            {
                throw new ArgumentNullException(nameof(cert));
            }

            try
            {
                X509Store m_store = new X509Store(st, sl);
                m_store.Open(OpenFlags.MaxAllowed);
                m_store.Add(cert);
                m_store.Close();
                return true;
            }
            catch (Exception ex)
            {
                AppTracer.ErrorWriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// validOnly is false, so expired or untrusted matches are removed too. Every match is
        /// removed, then each returned object is disposed; exceptions are traced and not rethrown.
        /// </summary>
        public static void RemoveFromStore(string subjectName, StoreName storeName, StoreLocation location)
        {
            try
            {
                using (X509Store store = new X509Store(storeName, location))
                {
                    store.Open(OpenFlags.ReadWrite);

                    X509Certificate2Collection certificatesInStore = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
                    for (int i = 0; i < certificatesInStore.Count; i++)
                    {
                        store.Remove(certificatesInStore[i]);
                    }

                    foreach (X509Certificate2 cert in certificatesInStore)
                    {
                        cert.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                AppTracer.ErrorWriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Client certificates are looked up in Personal and every other type in Trusted Root,
        /// matching where the creator installs them.
        /// </summary>
        public static X509Certificate2 GetX509Certificate2(string certificateGuid, CertificateType certificateType)
        {
            StoreName storeName = certificateType == CertificateType.ClientCertificate 
                ? StoreName.My
                : StoreName.Root;
            return GetX509Certificate2(GetFullCertificateSubjectName(certificateGuid, certificateType), storeName);
        }

        private static string GetFullCertificateSubjectName(string certificateGuid, CertificateType certificateType)
        {
            return certificateType == CertificateType.ClientCertificate
                ? GetFullClientCertificateSubjectName(certificateGuid)
                : GetFullRootCertificateSubjectName(certificateGuid);
        }

        /// <summary>
        /// The full name is reduced to its common name before searching, including invalid
        /// certificates. The first match is returned and every other match is disposed; null means
        /// none was found, and the caller owns the returned certificate.
        /// </summary>
        public static X509Certificate2 GetX509Certificate2(string fullSubjectName, StoreName storeName)
        {
            using (X509Store store = new X509Store(storeName, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);

                string commonName = GetCommonName(fullSubjectName);
                X509Certificate2Collection certificatesInStore = store.Certificates.Find(X509FindType.FindBySubjectName, commonName, false);

                X509Certificate2 comparisonItem = null;
                if (certificatesInStore.Count > 0)
                {
                    comparisonItem = certificatesInStore[0];
                }

                foreach (X509Certificate2 cert in certificatesInStore)
                {
                    if (!ReferenceEquals(cert, comparisonItem))
                    {
                        cert.Dispose();
                    }
                }

                return comparisonItem;
            }
        }

        /// <summary>
        /// A null certificate returns null. A certificate whose subject equals its issuer is
        /// reported as a trusted root, and any other as personal. Any exception while reading
        /// fields, such as the public key, is traced and yields null.
        /// </summary>
        public static CertificateInfo GetCertificateInfo(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            string location = certificate.Subject == certificate.Issuer 
                ? "LocalMachine\\Trusted Root Certification Authorities"
                : "LocalMachine\\Personal";
            
            try
            {
                return new CertificateInfo
                           {
                               Subject = GetCommonName(certificate.SubjectName.Name),
                               Location = location,
                               Issuer = GetCommonName(certificate.Issuer),
                               Algorithm = certificate.PublicKey.Oid.FriendlyName,
                               KeyLength = GetKeyLength(certificate.PublicKey.Key),
                               Thumbprint = certificate.Thumbprint,
                               ValidFromUtc = certificate.NotBefore.ToUniversalTime(),
                               ValidToUtc = certificate.NotAfter.ToUniversalTime()
                           };
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return null;
        }

        /// <summary>
        /// The CN text runs up to the next comma, and "cn=" matches regardless of case. For
        /// example, "CN=Name, O=Org" and "O=Org, CN=Name" both give "Name"; a subject without CN
        /// comes back unchanged, and null or empty gives null.
        /// </summary>
        public static string GetCommonName(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return null;
            }

            int indexOfCN = subject.IndexOf("CN=", StringComparison.InvariantCultureIgnoreCase);
            if (indexOfCN != -1)
            {
                int indexOfComma = subject.IndexOf(",", indexOfCN, StringComparison.InvariantCultureIgnoreCase);
                if (indexOfComma == -1)
                {
                    return subject.Substring(indexOfCN + 3);
                }

                return subject.Substring(indexOfCN + 3, indexOfComma - (indexOfCN + 3));
            }

            return subject;
        }
        #endregion

        /// <summary>
        /// RSA and DSA keys report their key size; any other algorithm reports 0.
        /// </summary>
        private static int GetKeyLength(AsymmetricAlgorithm key)
        {
            if (key is RSA asRSA)
            {
                return asRSA.KeySize;
            }
            if (key is DSA asDSA)
            {
                return asDSA.KeySize;
            }

            return 0;
        }
    }
}
