/*
 * Hands out one HistoryList per OpcNodeId, creating it on first request. It drops every list when
 * more than an hour has passed since the previous GetList call.
 */
using Opc.UaFx;
using System;
using System.Collections.Generic;

namespace BrideVik.Online.OpcUa.Standard
{
    public class HistoryListCache
    {
        private readonly Dictionary<OpcNodeId, HistoryList> m_HistoryLists;
        private DateTime m_LastAccessedOn;

        public HistoryListCache()
        {
            m_LastAccessedOn = DateTime.Now;
            m_HistoryLists = new Dictionary<OpcNodeId, HistoryList>();
        }

        public HistoryList GetList(OpcNodeId nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            lock (this)
            {
                TimeSpan timeSinceLastAccess = DateTime.Now - m_LastAccessedOn;
                // The idle check runs before the access time is refreshed, so each call measures
                // the gap since the last one. After a clear, a new empty list is returned.
                if (timeSinceLastAccess > TimeSpan.FromHours(1))
                {
                    m_HistoryLists.Clear();
                }

                m_LastAccessedOn = DateTime.Now;

                HistoryList historyList;
                if (!m_HistoryLists.TryGetValue(nodeId, out historyList))
                {
                    historyList = new HistoryList();
                    m_HistoryLists.Add(nodeId, historyList);
                }

                return historyList;
            }
        }
    }
}
