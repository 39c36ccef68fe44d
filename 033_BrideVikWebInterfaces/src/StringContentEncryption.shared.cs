/*
 * Signs strings and verifies signatures with RSA over SHA-256 and PKCS#1 v1.5 padding, taking keys
 * as .NET RSA XML strings. It can also generate a new 2048-bit key pair in that format.
 * WebUtilities signs license XML with SignData and checks it with VerifyData against the
 * LicenseKeySignaturePublicKey constant.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BrideVik.Web.Interfaces
{
    public class StringContentEncryptionShared
    {
        public const string LicenseKeySignaturePublicKey = "<RSAKeyValue><Modulus>PUBLIC_KEY_MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// The signature covers the UTF-8 bytes of data, so the verifier must receive exactly the
        /// same text. A malformed key XML makes FromXmlString throw, and nothing here catches it.
        /// </summary>
        public static string SignData(string data, string privateKeyXml)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKeyXml);

                byte[] rgb = UTF8Encoding.UTF8.GetBytes(data);
                byte[] signature = rsa.SignData(rgb, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                string signatureBase64 = Convert.ToBase64String(signature);

                return signatureBase64;
            }
        }

        /// <summary>
        /// A signature that does not match, invalid base64, or any exception while verifying
        /// returns false. A malformed key XML still throws, because FromXmlString runs before the
        /// try.
        /// </summary>
        public static bool VerifyData(string data, string signatureBase64, string publicKeyXml)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);

                try
                {
                    byte[] rgb = UTF8Encoding.UTF8.GetBytes(data);
                    byte[] signature = Convert.FromBase64String(signatureBase64);

                    if (rsa.VerifyData(rgb, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static (string publicKey, string privateKey) GenerateKeyPair()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                string publicKey = rsa.ToXmlString(includePrivateParameters: false);
                string privateKey = rsa.ToXmlString(includePrivateParameters: true);

                return (publicKey, privateKey);
            }
        }
    }
}
