/*
 * Keeps trace entries in an in-memory list capped per category and serves the newest ones, with an
 * optional category filter and an incremental read based on entry ids. The XML variant reloads the
 * list from the trace directory in Initialize; the text variant starts empty. Save hands off to
 * AppTracePersistence, which writes what AppTraceListener.Instance returns in the format chosen by
 * IsXmlStorage. A per-category count dictionary runs alongside the list so AddEntry can tell when
 * a category reaches its cap without scanning. Initialize must run before Save so the directory is
 * known.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.SimpleAppTraceStorage
{

    /// <summary>
    /// A very simple app trace store implementation
    /// </summary>
    public abstract class SimpleAppTraceStorage : IAppTraceStorage
    {


        /// <summary>
        /// With 1000, entries 1 to 1001 of a category only raise its counter to 1001; from entry
        /// 1002 on, each add removes the oldest entry of that category, so the category stays at
        /// 1001 entries.
        /// </summary>
        int m_MaxEntriesCountPerCategory = 1000;


        /// <summary>
        /// Store for all traces
        /// </summary>
        List<AppTraceEntry> m_AllEntries;
        string m_TraceDirectory;
        /// <summary>
        /// Counts per category as raised by Initialize and AddEntry; it is never decremented when
        /// an entry is removed, so once the cap is passed it stays at its highest value.
        /// </summary>
        Dictionary<int, int> m_CurrentCategoryEntriesCount;


        public SimpleAppTraceStorage()
        {
            m_AllEntries = new List<AppTraceEntry>();
            m_CurrentCategoryEntriesCount = new Dictionary<int, int>();
        }


        public int? MaxHistoryInMonths { get; set; } = null;


        protected abstract bool IsXmlStorage { get; }


        public void Initialize(string traceDirectory)
        {

            m_TraceDirectory = traceDirectory;

            // Only the XML variant reads existing traces, since AppTracePersistence loads only the
            // XML file.
            if(IsXmlStorage is true)
            {

                var entries = AppTracePersistence.Load(m_TraceDirectory);

                // The loaded list replaces the in-memory one and the counters are rebuilt from it,
                // so entries added before Initialize are dropped.
                m_AllEntries = entries;

                m_CurrentCategoryEntriesCount = new Dictionary<int, int>();

                foreach(var entry in entries)
                {
                    IncrementCurrentCategoryEntriesCount(entry.TraceCategory);
                }

            }

        }


        public IEnumerable<AppTraceEntry> GetLatestTraces(int[] categories, int maxCount, long? lastId)
        {

            List<AppTraceEntry> allEntries;

            lock (this)
            {

                // Filtering and taking the last maxCount run under the same lock on this that
                // AddEntry uses; ToList copies the result so the rest of the method works outside
                // the lock.
                allEntries = TakeLast(m_AllEntries
                    .Where(a => IsInCategory(a, categories)), maxCount)
                    .ToList();

            }

            // Without lastId the caller gets the newest maxCount matching entries.
            if (lastId == null)
            {
                return allEntries;
            }

            if (allEntries.Count == 0)
            {
                return allEntries;
            }

            // The number of new entries is derived from the difference between the newest id and
            // lastId, which relies on ids rising by one per entry.
            var receivedLastId = allEntries[allEntries.Count - 1].Id;

            // received count is the same as currently current count
            if (receivedLastId == lastId)
            {
                // Null, not an empty list, signals that nothing is newer than lastId, so callers
                // must handle null.
                return null;
            }

            // Not all entries were read, it is not complete
            var readEntriesCountInAllEntriesCollection = receivedLastId - lastId.Value;
            // E.g. newest id 110, lastId 105 and 20 entries taken: 110 - 105 = 5 is less than 20,
            // so only the last 5 are returned; a difference of 20 or more returns all 20.
            if (readEntriesCountInAllEntriesCollection < allEntries.Count)
            {
                return TakeLast(allEntries, (int)readEntriesCountInAllEntriesCollection).ToList();
            }

            return allEntries;

        }


        public long? GetLatestPersistenceTraceId()
        {
            lock(m_AllEntries)
            {

                // An empty list gives null rather than a default id.
                if(m_AllEntries.Count == 0)
                {
                    return null;
                }

                return m_AllEntries.Last().Id;

            }
        }


        bool IsInCategory(AppTraceEntry entry, int[] categories)
        {

            // When AnyAllowNull reports no categories every entry passes; otherwise only the
            // listed category ids match.
            if(categories.AnyAllowNull() is false)
            {
                return true;
            }

            return categories.Contains(entry.TraceCategory);
            
        }


        public void AddEntry(AppTraceEntry entry)
        {

            lock (this)
            {

                // The new entry is appended before the cap check, so when the cap is exceeded the
                // removal below takes an older entry of the same category.
                m_AllEntries.Add(entry);

                if(GetCurrentCategoryEntriesCount(entry.TraceCategory) > m_MaxEntriesCountPerCategory)
                {

                    // Entries are appended at the end, so the first match in this forward scan is
                    // the oldest entry of the category; only that one is removed.
                    for (int i = 0; i < m_AllEntries.Count; i++)
                    {
                        if(m_AllEntries[i].TraceCategory == entry.TraceCategory)
                        {
                            m_AllEntries.RemoveAt(i);
                            break;
                        }
                    }

                }
                else
                {
                    IncrementCurrentCategoryEntriesCount(entry.TraceCategory);
                }

            }

        }


        static IEnumerable<T> TakeLast<T>(IEnumerable<T> source, int number)
        {
            // Skipping Count() - number items, floored at 0, leaves the last number items, or all
            // of them when number is larger; e.g. 10 items and number 3 skip 7. Count() and Skip
            // each enumerate the source, so a filtered source is evaluated twice.
            return source.Skip(Math.Max(0, source.Count() - number));
        }


        /// <summary>
        /// if category does not exist yet, it is created with default value
        /// </summary>
        int GetCurrentCategoryEntriesCount(int categoryId)
        {

            int currentEntriesCount = 0;

            // TryGetValue sets the count to 0 for a missing category, and adding the key here has
            // the lookup create the category as a side effect.
            if(m_CurrentCategoryEntriesCount.TryGetValue(categoryId, out currentEntriesCount) is false)
            {
                m_CurrentCategoryEntriesCount.Add(categoryId, 0);
            }

            return currentEntriesCount;

        }


        void IncrementCurrentCategoryEntriesCount(int categoryId)
        {
            
            int currentEntriesCount;

            // After the Add, currentEntriesCount is still 0, so a new category ends at 1.
            if (m_CurrentCategoryEntriesCount.TryGetValue(categoryId, out currentEntriesCount) is false)
            {
                m_CurrentCategoryEntriesCount.Add(categoryId, 0);
            }

            m_CurrentCategoryEntriesCount[categoryId] = currentEntriesCount + 1;

        }


        public IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long? lastId)
        {
            // Returns an empty list whatever the arguments.
            return new List<AppTraceEntry>();
        }


        public void Save()
        {

            // What gets written comes from AppTraceListener.Instance, not from m_AllEntries
            // directly.
            if(IsXmlStorage)
            {
                AppTracePersistence.Save(m_TraceDirectory, TraceFileType.Xml);
            }
            else
            {
                AppTracePersistence.Save(m_TraceDirectory, TraceFileType.Text);
            }

        }

    }


    /// <summary>
    /// A very simple app trace store implementation
    /// </summary>
    public class SimpleXmlAppTraceStorage : SimpleAppTraceStorage
    {
        /// <summary>
        /// Makes Initialize load Traces.xml and Save write XML.
        /// </summary>
        protected override bool IsXmlStorage { get { return true; } }
    }


    /// <summary>
    /// A very simple app trace store implementation
    /// </summary>
    public class SimpleTextAppTraceStorage : SimpleAppTraceStorage
    {
        /// <summary>
        /// Makes Initialize skip loading and Save write Traces.txt.
        /// </summary>
        protected override bool IsXmlStorage { get { return false; } }
    }
}
