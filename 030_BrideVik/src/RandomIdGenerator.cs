/*
 * Builds strings of a given length from a character set, using one cryptographic random byte per
 * character.
 */
using System.Security.Cryptography;
using System.Text;

namespace BrideVik
{
    /// <summary>
    /// Creates random ids from the digits 0-9 and the letters a-z.
    /// </summary>
    public static class RandomIdGenerator
    {
        private const string m_Base36Chars = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string GetBase36(int length)
        {
            return GetRandomString(length, m_Base36Chars);
        }

        internal static string GetRandomString(int length, string chars)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            var result = new StringBuilder(length);
            // Each byte picks its character by remainder: for example, byte 40 with the 36 base36
            // characters gives chars[4], which is '4'.
            foreach (byte b in bytes)
                result.Append(chars[b % chars.Length]);
            return result.ToString();
        }
    }
}
