using System.Collections.Generic;
using System.Text;

namespace BrideVik
{
    /// <summary>
    /// Joins strings with a separator and splits them again; a separator or escape character inside
    /// a part is written with the escape character before it, so every part comes back unchanged.
    /// </summary>
    public static class DelimitStringsUtilities
    {
        /// <summary>
        /// A null array gives null; a null part is written as an empty part.
        /// </summary>
        public static string Join(string[] parts, char separator, char escapeChar)
        {
            if (parts == null)
            {
                return null;
            }

            var result = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(separator);
                }

                foreach (char c in parts[i] ?? string.Empty)
                {
                    if (c == separator || c == escapeChar)
                    {
                        result.Append(escapeChar);
                    }

                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// A null string gives null and an empty string no parts.
        /// </summary>
        public static string[] Split(string text, char separator, char escapeChar)
        {
            if (text == null)
            {
                return null;
            }

            var result = new List<string>();
            if (text.Length == 0)
            {
                return result.ToArray();
            }

            var part = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == escapeChar && i + 1 < text.Length)
                {
                    part.Append(text[++i]);
                }
                else if (c == separator)
                {
                    result.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }

            result.Add(part.ToString());
            return result.ToArray();
        }
    }
}
