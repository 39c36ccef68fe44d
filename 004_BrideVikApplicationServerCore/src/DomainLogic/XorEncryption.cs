using System;
using System.Text;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// Key XOR over UTF-16 text (WebUtilities.GetEncryptOrDecryptWithXor); the cyphered text travels as
    /// base64 of its UTF-16 bytes.
    /// </summary>
    public static class XorEncryption
    {
        public static string DecryptsWithXorToUnicodeString(string cypheredBase64Text, string key)
        {
            if (cypheredBase64Text == null)
            {
                return null;
            }
            var cypheredBytes = Convert.FromBase64String(cypheredBase64Text);
            return WebUtilities.GetEncryptOrDecryptWithXor(Encoding.Unicode.GetString(cypheredBytes), key);
        }
    }
}
