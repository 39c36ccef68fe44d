/*
 * Encrypts a text to Base64 and back under a key string that both sides must share. Each call gets
 * a fresh Aes object from CreateAes. Encryption writes that object's random IV ahead of the cipher
 * bytes, and decryption swaps in the IV read from the front of the data. A null text passes
 * through as null, and a null key throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrideVik
{
    /// <summary>
    /// AES-256-CBC with the key derived from a shared secret text (SHA-256) and a random IV written
    /// before the cipher text; the result is Base64.
    /// </summary>
    public static class SymmetricEncryption
    {
        public static string EncryptToBase64String(string text, string key)
        {
            if (text == null)
                return null;
            using (var aes = CreateAes(key))
            using (var stream = new MemoryStream())
            {
                // The IV is written unencrypted ahead of the cipher text, so the output differs
                // from call to call and decryption can read the IV back.
                stream.Write(aes.IV, 0, aes.IV.Length);
                // The CryptoStream must be disposed before ToArray because disposing writes the
                // last padded block. For example, "hello" (5 bytes) pads to 16 bytes, and 16 IV
                // bytes plus 16 cipher bytes give 44 Base64 characters.
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static string DecryptFromBase64String(string base64Text, string key)
        {
            if (base64Text == null)
                return null;
            byte[] data = Convert.FromBase64String(base64Text);
            using (var aes = CreateAes(key))
            {
                if (data.Length < aes.IV.Length)
                    throw new CryptographicException("Cipher text too short");
                var iv = new byte[aes.IV.Length];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, so any key string, even an empty one, yields a 256-bit
                // key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            aes.GenerateIV();
            return aes;
        }
    }
}
