/*
 * Decides whether an object name is acceptable. After trimming, the name must be non-empty and
 * contain no character that is invalid in file names, and none of ',', '@', ';' and '|'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrideVik
{
    public static class ObjectNameUtilities
    {
        public const int MinObjectNameLength = 1;

        /// <summary>
        /// Union also drops duplicates, and this one array is what GetInvalidObjectNameTokens
        /// returns.
        /// </summary>
        private static readonly char[] m_InvalidObjectNameTokens = Path.GetInvalidFileNameChars().Union(new char[] { ',', '@', ';', '|' }).ToArray();

        public static IEnumerable<char> GetInvalidObjectNameTokens()
        {
            return m_InvalidObjectNameTokens;
        }

        public static bool IsObjectNameAllowed(string objectName)
        {
            // Only the trimmed name is checked, so leading and trailing spaces are ignored, e.g. "
            // a " passes.
            objectName = objectName?.Trim();
            if (string.IsNullOrEmpty(objectName))
            {
                return false;
            }

            if (objectName.Length < MinObjectNameLength)
            {
                return false;
            }

            foreach (char invalidCharToken in m_InvalidObjectNameTokens)
            {
                if (objectName.Contains(invalidCharToken))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
