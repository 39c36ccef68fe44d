using System;
using System.Security.Cryptography;
using System.Text;

namespace BrideVik
{
    /// <summary>
    /// Keeps sensitive setting and parameter values (passwords) out of plain sight in files: AES
    /// with a key built into the product, random IV in front, Base64 text.
    /// </summary>
    public static class SimpleEncryption
    {
        private const string m_Key = "BrideVik.SecureStorage.SimpleEncryption";

        public static string EncryptString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return SymmetricEncryption.EncryptToBase64String(text, m_Key);
        }

        /// <summary>
        /// A value that is not an encrypted text (e.g. typed into a file by hand) is returned as it is.
        /// </summary>
        public static string DecryptString(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return encryptedText;
            try
            {
                return SymmetricEncryption.DecryptFromBase64String(encryptedText, m_Key);
            }
            catch (FormatException)
            {
                return encryptedText;
            }
            catch (CryptographicException)
            {
                return encryptedText;
            }
        }
    }
}
