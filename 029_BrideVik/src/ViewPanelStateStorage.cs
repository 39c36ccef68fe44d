namespace BrideVik
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Gets or sets the value of whether a <see cref="ViewPanel"/> is expanded.
    /// </summary>
    public static class ViewPanelStateStorage
    {
        /// <summary>
        /// Saves the value of whether a <see cref="ViewPanel"/> is expanded.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isExpanded">IF set to <c>true</c> then the <see cref="ViewPanel"/> is expanded.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        public static void SaveIsExpanded(string name, bool isExpanded)
        {
            // Dictionary keys cannot be null, so a null name is rejected here rather than by the
            // dictionary.
            if (name == null)
                throw new ArgumentNullException("name");
            // Every read and write locks the same dictionary, so panels on different threads can
            // share the store; a later save for a name overwrites the earlier one.
            lock (m_ViewPanelStateStorage)
                m_ViewPanelStateStorage[name] = isExpanded;
        }        

        /// <summary>
        /// Gets a copy of all stored expanded states.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, bool> GetAllStates()
        {
            // A copy is returned so callers can enumerate it while other threads keep saving.
            lock (m_ViewPanelStateStorage)
                return new Dictionary<string, bool>(m_ViewPanelStateStorage);
        }

        /// <summary>
        /// Gets the value of whether a <see cref="ViewPanel"/> is expanded.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultIsExpanded">The value returned when no state is stored for <paramref name="name"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        public static bool GetIsExpanded(string name, bool defaultIsExpanded)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            lock (m_ViewPanelStateStorage)
            {
                bool isExpanded;
                // The lock is released before the default is returned; the default is never
                // written into the store.
                if (m_ViewPanelStateStorage.TryGetValue(name, out isExpanded))
                    return isExpanded;
            }
            return defaultIsExpanded;
        }

        /// <summary>
        /// The store is static and in memory, so states last for the life of the process and are
        /// shared by every panel that uses the same scope name.
        /// </summary>
        private static readonly Dictionary<string, bool> m_ViewPanelStateStorage = new Dictionary<string, bool>();
    }
}
