/*
 * Encodes a licensee name, an application name and a signing version into named parameters tied to
 * a stream's content, and reads them back. CreateAppSigning hashes the presentation stream with
 * MD5 into a lowercase hex string and passes each value through the XOR helper from WebUtilities,
 * using that hash as the key. GetLicenseData takes a hash the caller already computed and passes
 * the stored values through the same helper with it. The caller must supply the hex hash of the
 * same content, in the form CalculateHash produces, for the values to come back as written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.Interfaces;

namespace BrideVik.App.Base
{
    public static class ApplicationSigningV1
    {
        /// <summary>
        /// Parameter names used both when writing and when looking properties up; reading finds
        /// entries by these exact names.
        /// </summary>
        private const string m_LicenseeName = "Licensee";
        private const string m_ApplicationName = "ApplicationName";
        private const string m_SigningVersionName = "Version";
        /// <summary>
        /// GetLicenseData accepts the signing only when the decoded version equals this string
        /// exactly.
        /// </summary>
        private const string m_SigningVersion = "1.0.0.0";

        /// <summary>
        /// ComputeHash reads the stream from its current position to the end, so the stream is left
        /// at its end and must be rewound before any further reads.
        /// </summary>
        public static NamedParameterData[] CreateAppSigning(Stream presentationData, ApplicationLicenseData licenseData)
        {
            // The hash is computed once and used as the key for all three values.
            var hash = CalculateHash(presentationData);

            var properties = new List<NamedParameterData>
            {
                CreateProperty(m_LicenseeName, licenseData.Licensee, hash),
                CreateProperty(m_ApplicationName, licenseData.ApplicationName, hash),
                CreateProperty(m_SigningVersionName, m_SigningVersion, hash),
            };

            return properties.ToArray();
        }

        /// <summary>
        /// The hash argument is used directly as the key, so it must have the same format as
        /// CalculateHash's output.
        /// </summary>
        public static ApplicationLicenseData GetLicenseData(string presentationDataStreamHash, NamedParameterData[] appSigning)
        {
            var hash = presentationDataStreamHash;

            // The version is decoded and checked first. A null appSigning array gives a null
            // version, which fails the comparison and returns null.
            var version = GetPropertyValue(m_SigningVersionName, appSigning, hash);
            if (version != m_SigningVersion)
            {
                return null; // Licensee and AppName don't matter... cancel everything
            }

            // A missing property decodes to null, so the returned object may hold null fields.
            var licensee = GetPropertyValue(m_LicenseeName, appSigning, hash);
            var appName = GetPropertyValue(m_ApplicationName, appSigning, hash);

            return new ApplicationLicenseData(licensee, appName);
        }

        /// <summary>
        /// MD5 yields 16 bytes, and each byte becomes two lowercase hex digits, giving a
        /// 32-character string. For example, byte 0xAB becomes "ab".
        /// </summary>
        public static string CalculateHash(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(stream))
                {
                    sb.Append(b.ToString("x2").ToLower());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// A null or empty value is stored with a null Value and is not encoded.
        /// </summary>
        private static NamedParameterData CreateProperty(string name, string value, string hash)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new NamedParameterData
                {
                    Name = name,
                    Value = null
                };
            }

            return new NamedParameterData
            {
                Name = name,
                Value = WebUtilities.GetEncryptOrDecryptWithXor(value, hash)
            };
        }

        /// <summary>
        /// Only the first entry with a matching name is used, so later duplicates are ignored. A
        /// null array or a missing name returns null.
        /// </summary>
        private static string GetPropertyValue(string propertyName, NamedParameterData[] properties, string hash)
        {
            if (properties == null)
            {
                return null;
            }

            var parameter = properties.FirstOrDefault(a => a.Name == propertyName);
            if (parameter != null)
            {
                return WebUtilities.GetEncryptOrDecryptWithXor(parameter.Value, hash);
            }

            return null;
        }
    }
}
