/*
 * Hands out one shared ActualMessageFilter per distinct pair of filter strings, under a lock on
 * the dictionary. New filters are numbered 0, 1, 2 and so on.
 */
using System.Collections.Generic;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class ActualMessageFilterCache
    {
        #region Private variables

        private readonly Dictionary<string, ActualMessageFilter> m_FilterCache = new Dictionary<string, ActualMessageFilter>();
        private int m_NextFilterId;

        #endregion

        #region Public methods

        public ActualMessageFilter GetMessageFilter(string classesFilter, string groupsFilter)
        {
            // Null and empty map to the same key, so both get the same filter.
            classesFilter = classesFilter ?? string.Empty;
            groupsFilter = groupsFilter ?? string.Empty;

            // Keys compare the raw text, so "1,2" and "1, 2" yield separate filters with separate
            // ids. Nothing here removes an entry.
            string filterKey = $"{classesFilter}|{groupsFilter}";
            lock (m_FilterCache)
            {
                if (!m_FilterCache.TryGetValue(filterKey, out ActualMessageFilter filter))
                {
                    filter = new ActualMessageFilter(classesFilter, groupsFilter, m_NextFilterId);
                    m_NextFilterId++;

                    m_FilterCache.Add(filterKey, filter);
                }

                return filter;
            }
        }

        #endregion
    }
}
