using System.Globalization;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    /// <summary>
    /// Hands out increasing ids; the lock keeps them unique across threads for the lifetime of one
    /// instance.
    /// </summary>
    public sealed class UniqueIdentifierProvider
    {
        #region Private Fields

        /// <summary>
        /// Is added to each identifier to have a unique indicator for each identifier
        /// (is searched for during identifier normalization)
        /// </summary>
        private const string m_IdentifierSuffix = @"AC399A7B748941F";

        /// <summary>
        /// Starts at 0 and is incremented before it is returned, so the first id is 1.
        /// </summary>
        private int m_NextId = 0;

        #endregion Private Fields

        #region Public / External Methods

        public int GetNextId()
        {
            lock (this)
            {
                m_NextId++;

                return m_NextId;
            }
        }

        /// <summary>
        /// Builds names like "id_1_" followed by the fixed suffix; the suffix makes generated names
        /// easy to spot.
        /// </summary>
        public string GetNextUniqueIdentifier()
        {
            // Append an unique ID at the end (as it is hidden from the programmer we can modify this
            // content anyway we want)
            var identifier = @"id_" + GetNextId().ToString(CultureInfo.InvariantCulture) + @"_" + m_IdentifierSuffix;

            return identifier;
        }

        #endregion Public / External Methods
    }
}
