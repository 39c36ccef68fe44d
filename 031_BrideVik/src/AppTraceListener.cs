using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using BrideVik.Shared;

namespace BrideVik
{
    /// <summary>
    /// Trace listener that stores entries through an IAppTraceStorage and numbers them with ids
    /// that only increase.
    /// </summary>
    public class AppTraceListener : TraceListener
    {
        private string          m_Name;
        private readonly IAppTraceStorage m_Storage;
        private long            m_LastId;

        internal AppTraceListener(string traceDirectory, Type storageType)
        {
            if (traceDirectory == null)
            {
                throw new ArgumentNullException("traceDirectory");
            }

            if (storageType == null)
            {
                throw new ArgumentNullException("storageType");
            }

            // The storage type needs a public parameterless constructor and must implement
            // IAppTraceStorage, or the cast fails.
            m_Storage = (IAppTraceStorage)Activator.CreateInstance(storageType);
            m_Storage.Initialize(traceDirectory);
            // Numbering continues from the latest persisted id, so ids keep increasing across
            // restarts; empty storage starts at 0.
            long? lastId = m_Storage.GetLatestPersistenceTraceId();
            if (lastId != null)
            {
                m_LastId = lastId.Value;
            }
            else
            {
                m_LastId = 0;
            }
            
            // Instance looks the listener up by this name, so changing the name makes it
            // unreachable through Instance.
            m_Name = "traceLogListener";
        }

        /// <summary>
        /// Registers the listener globally with Trace; calling this again adds a second listener.
        /// </summary>
        public static AppTraceListener Create(string dataDirectory, Type storageType = null)
        {
            if (storageType == null)
            {
                storageType = typeof(BrideVik.SimpleAppTraceStorage.SimpleTextAppTraceStorage);
            }

            var traceListener = new AppTraceListener(dataDirectory, storageType);
            Trace.Listeners.Add(traceListener);
            return traceListener;
        }

        public static AppTraceListener Instance
        {
            get { return Trace.Listeners["traceLogListener"] as AppTraceListener; }
        }

        public override string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public void SetMaxHistoryInMonths(int? newValue)
        {
            m_Storage.MaxHistoryInMonths = newValue;
        }

        /// <summary>
        /// Returns the latest traces with the passed categories
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="maxCount"></param>
        /// <param name="lastId">Optinal. The id of all traces of this app in the winlog that are guaranteed to be read already. Exclusive.</param>
        /// <returns>An object containing the trace entries read and the latest trace id from all traces of this app available in the winlog. 
        /// The latter might not be part of the resulting entries due to the constaint maxCount but can be used as the next call's lastId</returns>
        public AppTraceEntryList GetLatestTraces(int[] categories, int maxCount, long? lastId)
        {
            // The caller has already seen everything up to the current id, so storage is not
            // queried.
            if (lastId != null && lastId == m_LastId)
            {
                return new AppTraceEntryList()
                           {
                               LatestOverallTraceId = lastId,
                               Traces = new AppTraceEntry[0]
                           };
            }

            long savedOverallLastId;
            lock (this)
            {
                savedOverallLastId = m_LastId;
            }

            IEnumerable<AppTraceEntry> resultEntries = m_Storage.GetLatestTraces(categories, maxCount, lastId);

            long currentOverallLastId;
            lock (this)
            {
                currentOverallLastId = m_LastId;
            }

            var localLastId = savedOverallLastId;
            // If entries were added during the query, the reported latest id only advances to the
            // first returned entry's id, and only if that is newer. Any id that was not returned
            // is then read again on the next call instead of being skipped.
            if ((currentOverallLastId != savedOverallLastId) && resultEntries.AnyAllowNull())
            {
                var newEntry = resultEntries.First();
                if (newEntry.Id > savedOverallLastId)
                {
                    localLastId = newEntry.Id;
                }
            }

            return new AppTraceEntryList()
                       {
                           Traces = resultEntries,
                           LatestOverallTraceId = localLastId
                       };
        }

        public IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long? lastId)
        {
            return m_Storage.GetHistoryTraces(categories, maxCount, lastId);
        }

        public long GetLatestTraceId()
        {
            lock (this)
            {
                return m_LastId;
            }
        }

        #region TraceListener members

        /// <summary>
        /// Write and WriteLine behave the same: each call becomes a separate Debug-category entry.
        /// </summary>
        public override void Write(string message)
        {
            AddEntry(message, 0, null, null, null);
        }

        public override void WriteLine(string message)
        {
            AddEntry(message, 0, null, null, null);
        }

        public override bool IsThreadSafe
        {
            get { return true; }
        }

        public void Save()
        {
            m_Storage.Save();
        }

        #endregion

        #region Private

        /// <summary>
        /// Add an entry. The text may contain multi-line entries.
        /// </summary>
        public void AddEntry(string text, int category, string group, string subGroup, DateTime? timeStamp = null)
        {
            // The id is taken under the same lock that stores the entry, so concurrent writers never
            // get the same id and the entries reach storage one at a time in id order.
            long localLastId;
            lock (this)
            {
                m_LastId++;
                localLastId = m_LastId;

                var entry = new AppTraceEntry
                                {
                                    Id = localLastId,
                                    Group = group,
                                    SubGroup = subGroup,
                                    TraceCategory = category,
                                    Message = text,
                                    TimeStamp = timeStamp ?? DateTime.Now
                                };

                m_Storage.AddEntry(entry);
            }
        }
        
        #endregion
    }
}
