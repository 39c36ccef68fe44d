/*
 * Gathers static helpers for splitting server names, formatting ids, classifying licenses, naming
 * license templates for display, and mapping language codes to the supported languages. It also
 * turns license data into portable strings in two ways. Hardware license info is serialized to XML
 * and signed through StringContentEncryptionShared, and is accepted back only when the signature
 * verifies against the embedded public key. Gateway license info is serialized to XML, prefixed
 * with a machine id, XORed with a fixed key and base64-encoded, and is accepted back only for the
 * same machine id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using BrideVik.Web.Interfaces._Data;
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public static class WebUtilities
    {
        /// <summary>
        /// Shared by the gateway license encoder and decoder; strings encoded with a different
        /// value do not decode back to the original text.
        /// </summary>
        private const string m_LicenseXorKey = "LICENSE_XOR_KEY_PLACEHOLDER";

        /// <summary>
        /// Splits at the first dot: "abc.gw.x" gives domain "abc" and gateway "gw.x". A null name
        /// throws, and no dot or a leading dot returns false with both outputs null. A trailing
        /// dot, as in "abc.", returns false yet leaves domain "abc" and gateway "" set.
        /// </summary>
        public static bool GetServerNameParts(string serverName, out string domainName, out string gatewayName)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            domainName = null;
            gatewayName = null;

            var dotPos = serverName.IndexOf('.');
            if (dotPos <= 0)
            {
                return false;
            }

            domainName = serverName.Substring(0, dotPos);
            gatewayName = serverName.Substring(dotPos + 1, serverName.Length - dotPos - 1);

            return !String.IsNullOrEmpty(domainName) && !String.IsNullOrEmpty(gatewayName);
        }

        /// <summary>
        /// Zero-pads to nine characters using invariant digits, so 42 becomes "000000042"; longer
        /// values are returned as they are, not truncated.
        /// </summary>
        public static string GetFormattedId(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture).PadLeft(9, '0');
        }

        public static bool IsInvoicedLicenseFee(LicenseUsageType usageType, bool hasTotal)
        {
            return usageType == LicenseUsageType.Commercial || hasTotal;
        }

        /// <summary>
        /// Passes TotalBillingAmountGross == 0.0, an exact comparison, as hasTotal. A fee with a
        /// gross total of exactly zero is therefore reported as invoiced for any usage type, while
        /// a non-zero total is invoiced only for Commercial.
        /// </summary>
        public static bool IsInvoicedLicenseFee(Invoice licenseFee, LicenseUsageType licenseUsageType)
        {
            var notSubscriptionOrHasTotal = licenseFee.TotalBillingAmountGross == 0.0;

            return IsInvoicedLicenseFee(licenseUsageType, notSubscriptionOrHasTotal);
        }

        /// <summary>
        /// Same test as the LicenseTemplateInfo overload below; both must change together so that
        /// templates and template infos are classified alike.
        /// </summary>
        public static bool IsGatewaySubscription(LicenseTemplate licenseTemplate)
        {
            return licenseTemplate.LicensedProductType == LicensedProductType.Gateway && licenseTemplate.LicensePeriodUsageType == LicensePeriodUsageType.Subscription;
        }

        public static bool IsGatewaySubscription(LicenseTemplateInfo licenseTemplate)
        {
            return licenseTemplate.LicensedProductType == LicensedProductType.Gateway && licenseTemplate.LicensePeriodUsageType == LicensePeriodUsageType.Subscription;
        }

        /// <summary>
        /// Serializes info with an XmlSerializer for its runtime type, signs the resulting XML
        /// text, and returns both. GetHardwareLicenseInfoOrNullByLicenseKey needs that exact XML
        /// and signature, and accepts them only if privateKeyXml pairs with the embedded public
        /// key.
        /// </summary>
        public static SignedContent GetLicenseKeyFromHardwareLicenseInfo(HardwareLicenseInfo info, string privateKeyXml)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            if (privateKeyXml == null)
            {
                throw new ArgumentNullException(nameof(privateKeyXml));
            }

            string licenseKey;
            XmlSerializer serializer = new XmlSerializer(info.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, info);

                licenseKey = textWriter.ToString();
            }

            var signature = StringContentEncryptionShared.SignData(licenseKey, privateKeyXml);
            return new SignedContent(licenseKey, signature);
        }

        /// <summary>
        /// Every failure returns null instead of throwing: a missing key or signature, a signature
        /// that does not verify against LicenseKeySignaturePublicKey, or XML that does not
        /// deserialize as HardwareLicenseInfo.
        /// </summary>
        public static HardwareLicenseInfo GetHardwareLicenseInfoOrNullByLicenseKey(string licenseKey, string signature)
        {
            if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(signature))
            {
                return null;
            }

            try
            {
                if (!StringContentEncryptionShared.VerifyData(licenseKey, signature, StringContentEncryptionShared.LicenseKeySignaturePublicKey))
                {
                    return null;
                }

                var serializer = XmlSerializer.FromTypes(new Type[] { typeof(HardwareLicenseInfo) })[0];
                using (StringReader textReader = new StringReader(licenseKey))
                {
                    var result = (HardwareLicenseInfo) serializer.Deserialize(textReader);
                    return result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Produces base64 of the UTF-16 bytes of the XORed text "machineId:xml". The decoder
        /// splits at the first colon and rejects a colon at position 0, so a round trip needs a
        /// non-empty machineId that contains no ':'.
        /// </summary>
        public static string GetGatewayLicenseInfoAsBase64Encrypted(GatewayLicenseInfo licenseInfo, string machineId)
        {
            if (licenseInfo == null)
            {
                throw new ArgumentNullException(nameof(licenseInfo));
            }

            if (machineId == null)
            {
                throw new ArgumentNullException("serverId");
            }

            string contentText;
            XmlSerializer serializer = new XmlSerializer(licenseInfo.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, licenseInfo);

                contentText = textWriter.ToString();
            }

            var encryptedContent = GetEncryptOrDecryptWithXor(machineId + ":" + contentText, m_LicenseXorKey);
            var result = Convert.ToBase64String(Encoding.Unicode.GetBytes(encryptedContent));
            return result;
        }

        /// <summary>
        /// Reverses GetGatewayLicenseInfoAsBase64Encrypted: base64 to bytes, bytes to UTF-16 text,
        /// then XOR again with the same key to restore the text. It then checks the machine id
        /// prefix and deserializes the rest. The null checks throw inside the try, so null
        /// arguments also end in null.
        /// </summary>
        public static GatewayLicenseInfo GetGatewayLicenseInfoFromBase64Encrypted(string licenseInfoAsBase64Encrypted, string machineId)
        {
            try
            {
                if (licenseInfoAsBase64Encrypted == null)
                {
                    throw new ArgumentNullException(nameof(licenseInfoAsBase64Encrypted));
                }

                if (machineId == null)
                {
                    throw new ArgumentNullException("serverId");
                }

                var encryptedContent = Convert.FromBase64String(licenseInfoAsBase64Encrypted);
                var decryptedContent = GetEncryptOrDecryptWithXor(Encoding.Unicode.GetString(encryptedContent, 0, encryptedContent.Length), m_LicenseXorKey);

                var colonPos = decryptedContent.IndexOf(':');
                // No colon, or a colon at position 0 (an empty machine id), means the text is not
                // in the expected form.
                if (colonPos <= 0)
                {
                    return null;
                }

                var contentMachineId = decryptedContent.Substring(0, colonPos);
                // Ordinal, case-sensitive comparison: a license encoded for "PC1" is rejected for
                // "pc1".
                if (machineId != contentMachineId)
                {
                    return null;
                }

                var containedText = decryptedContent.Substring(colonPos + 1, decryptedContent.Length - colonPos - 1);

                var serializer = XmlSerializer.FromTypes(new Type[] { typeof(GatewayLicenseInfo) })[0];
                using (var textReader = new StringReader(containedText))
                {
                    var result = (GatewayLicenseInfo) serializer.Deserialize(textReader);
                    return result;
                }
            }
            catch (Exception)
            {
                // decryption errors do not break the whole authority login process!
                return null;
            }
        }

        /// <summary>
        /// XORs each character with the key character at i % key.Length, so applying it twice with
        /// the same key returns the input; with a 3-character key, text[4] uses key[1]. An empty
        /// key throws DivideByZeroException, and the output can hold any character value, including
        /// control characters.
        /// </summary>
        public static string GetEncryptOrDecryptWithXor(string text, string key)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                var index = i % key.Length;
                var keyChar = key[index];
                var encC = (char) (c ^ keyChar);

                result.Append(encC);
            }
            return result.ToString();
        }

        /// <summary>
        /// Builds a new list on each call. GetDisplayLanguageName and GetWebLanguage match codes
        /// against it, so adding an entry here makes that code recognized by both.
        /// </summary>
        public static IEnumerable<WebLanguageDescription> GetSupportedLanguages()
        {
            return new List<WebLanguageDescription>
            {
                new WebLanguageDescription("de", WebLanguage.German, "German"),
                new WebLanguageDescription("en", WebLanguage.English, "English")
            };
        }

        /// <summary>
        /// Checks in order. The exact, case-sensitive name "Trial14Days" wins regardless of
        /// isPublic. Then, for public templates only, known names matched case-insensitively map to
        /// fixed display names. Anything else returns the raw name, with a usage type suffix when
        /// usageType is given; for example, ("Pro", English, false, Commercial) gives "Pro
        /// (Commercial license)".
        /// </summary>
        public static string GetLicenseTemplateName(WebLanguage language, string licenseTemplateName, bool isPublic, LicenseUsageType? usageType = null, bool noticeIfFree = false)
        {
            if (licenseTemplateName == "Trial14Days")
            {
                // Only English gets the English text here, whereas the Direct branch below gives
                // the English text to every language except German.
                if (language == WebLanguage.English)
                {
                    return "Test license";
                }
                else
                {
                    return "Testlizenz";
                }
            }

            if (isPublic)
            {
                if (licenseTemplateName.Equals("Basic", StringComparison.CurrentCultureIgnoreCase) ||
                    licenseTemplateName.Equals("BasicPerpetual", StringComparison.CurrentCultureIgnoreCase) ||
                    licenseTemplateName.Equals("BasicPerDevice", StringComparison.CurrentCultureIgnoreCase))
                {
                    return "BASIC";
                }
                else if (licenseTemplateName.Equals("Standard", StringComparison.CurrentCultureIgnoreCase))
                {
                    return "STANDARD";
                }
                else if (licenseTemplateName.Equals("Pro", StringComparison.CurrentCultureIgnoreCase))
                {
                    return "PRO";
                }
                else if (licenseTemplateName.Equals("Direct", StringComparison.CurrentCultureIgnoreCase) ||
                    licenseTemplateName.Equals("DirectPerDevice", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (language != WebLanguage.German)
                    {
                        return "DIRECT";
                    }
                    else
                    {
                        return "DIREKT";
                    }
                }
                else if (licenseTemplateName.Equals("Developer", StringComparison.CurrentCultureIgnoreCase))
                {
                    // For example, German with noticeIfFree gives "STANDARD Entwicklerlizenz
                    // (kostenlos)".
                    var licenseName = language == WebLanguage.German ? "STANDARD Entwicklerlizenz" : "STANDARD Developer License";
                    if (noticeIfFree)
                    {
                        licenseName = licenseName + " " + (language == WebLanguage.German ? "(kostenlos)" : "(free)");
                    }

                    return licenseName;
                }
                else if (licenseTemplateName.Equals("Demo", StringComparison.CurrentCultureIgnoreCase))
                {
                    var licenseName = language == WebLanguage.German ? "PRO Entwicklerlizenz" : "PRO Developer License";
                    if (noticeIfFree)
                    {
                        licenseName = licenseName + " " + (language == WebLanguage.German ? "(kostenlos)" : "(free)");
                    }

                    return licenseName;
                }
            }

            // Public names not matched above also reach this point; without a usage type, the name
            // is returned unchanged.
            if (usageType == null)
            {
                return licenseTemplateName;
            }

            string usageTypeName = null;
            // A usage type other than the three cases leaves usageTypeName null, giving the name
            // followed by " ()".
            switch (usageType)
            {
                case LicenseUsageType.Commercial:
                    usageTypeName = language == WebLanguage.German ? "Geschäftliche Lizenz" : "Commercial license";
                    break;

                case LicenseUsageType.Developer:
                    usageTypeName = language == WebLanguage.German ? "Entwicklerlizenz" : "Developer license";
                    break;

                case LicenseUsageType.Demo:
                    usageTypeName = language == WebLanguage.German ? "Demo-Lizenz" : "Demo license";
                    break;
            }

            return licenseTemplateName + " (" + usageTypeName + ")";
        }

        /// <summary>
        /// Unlike GetWebLanguage, this compares the whole lowercased code without truncating. So
        /// "de" gives "German", but "de-DE" falls back to "English", as do null, empty or unknown
        /// codes.
        /// </summary>
        public static string GetDisplayLanguageName(string languageCode)
        {
            if (String.IsNullOrEmpty(languageCode))
            {
                return "English";
            }

            languageCode = languageCode.ToLowerInvariant();

            var language = WebUtilities.GetSupportedLanguages().Where(a => a.LanguageCode == languageCode).Select(a => a.EnglishName).DefaultIfEmpty("English").First();
            return language;
        }

        /// <summary>
        /// Demo and Developer count as free; Commercial and any other usage type do not.
        /// </summary>
        public static bool IsFreeLicense(LicenseUsageType usageType)
        {
            if (usageType == LicenseUsageType.Demo || usageType == LicenseUsageType.Developer)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsPerpetualLicense(LicensePeriodUsageType licensePeriodUsageType)
        {
            return licensePeriodUsageType == LicensePeriodUsageType.Perpetual;
        }

        /// <summary>
        /// Returns a fixed calendar date with Kind set to Utc, built anew on each read.
        /// </summary>
        public static DateTime OfflineLicenseKeySupportedUntilUtc
        {
            get
            {
                return DateTime.SpecifyKind(new DateTime(2024, 11, 5), DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Lowercases the code and keeps only its first two characters, so "DE-at" maps to German,
        /// while "fr" or an empty code maps to English.
        /// </summary>
        public static WebLanguage GetWebLanguage(string languageCode)
        {
            if (String.IsNullOrEmpty(languageCode))
            {
                return WebLanguage.English;
            }

            languageCode = languageCode.ToLowerInvariant();
            if (languageCode.Length > 2)
            {
                languageCode = languageCode.Substring(0, 2);
            }

            var language = WebUtilities.GetSupportedLanguages().Where(a => a.LanguageCode == languageCode).Select(a => a.WebLanguage).DefaultIfEmpty(WebLanguage.English).First();
            return language;
        }
    }
}

namespace BrideVik.Web.Interfaces._Data
{
    internal class ProductDetailsInfo
    {
    }
}
