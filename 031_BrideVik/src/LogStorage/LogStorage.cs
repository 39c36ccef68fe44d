using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideVik;

namespace BrideVik.LogStorage
{
    /// <summary>
    /// Implements the interface <see cref="IAppTraceStorage" /> for storing traces. Traces are stored in files in a 
    /// specific directory, in files grouped for months in subdirectories grouped for years. Older traces are only
    /// loaded on demand. A maximum number of debug traces are held buffered. Up to this number of traces, the oldest
    /// traces are removed if more traces are added. Debug traces are always added in the memory only and not
    /// persisted in files.
    /// </summary>
    public sealed class LogStorage : IAppTraceStorage
    {
        /// <summary>
        /// Guards the log files and is static, so every instance in the process shares it. Readers
        /// take it before m_EntriesLock, and Cleanup takes it only around each delete.
        /// </summary>
        private static readonly object m_FileLock = new object();
        /// <summary>
        /// Guards m_NewEntries, m_DebugEntries and m_LatestNonDebugId. It is also static, so it is
        /// shared across instances. It is only ever taken inside m_FileLock or alone, never the
        /// other way round.
        /// </summary>
        private static readonly object m_EntriesLock = new object();
        private readonly List<AppTraceEntry> m_NewEntries;
        private readonly LinkedList<AppTraceEntry> m_DebugEntries;
        /// <summary>
        /// Debug entries beyond this count drop the oldest one. With 2000 kept, adding entry 2001
        /// removes the first.
        /// </summary>
        private const int m_MaxDebugEntries = 2000;
        /// <summary>
        /// Reaching this many unsaved non-debug entries starts a background save.
        /// </summary>
        private const int m_MaxNewEntriesBeforeSave = 2000;

        private string m_LogsDirectory;
        private int? m_MaxHistoryInMonths = null;
        /// <summary>
        /// Caches the first (smallest) Id in each log file, so GetHistoryTraces can skip files
        /// without loading them. It is filled lazily and read and written only under m_FileLock.
        /// </summary>
        private readonly Dictionary<LogFileNameInfo, long> m_SmallestIds;
        /// <summary>
        /// Id of the newest non-debug entry added. It lets GetLatestTraces return early when
        /// nothing newer can exist in files.
        /// </summary>
        private long? m_LatestNonDebugId = null;
        /// <summary>
        /// Volatile so that the flag set by AddEntry and cleared by the save task is seen across
        /// threads.
        /// </summary>
        private volatile bool m_IsSaveTriggered = false;

        /// <summary>
        /// Creates a new instance of the <see cref="LogStorage" /> class.
        /// </summary>
        public LogStorage()
        {
            m_SmallestIds = new Dictionary<LogFileNameInfo, long>();
            m_NewEntries = new List<AppTraceEntry>();
            m_DebugEntries = new LinkedList<AppTraceEntry>();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize(string logsDirectory)
        {
            if (logsDirectory == null)
            {
                throw new ArgumentNullException("logsDirectory");
            }

            m_LogsDirectory = logsDirectory;
        }

        /// <summary>
        /// Gets or sets the max count of months for which log entries are hold before they are deleted. The
        /// files are deleted only when <see cref="Save" /> is called and when this property is set. Files are
        /// never deleted if no actual number of months is set.
        /// </summary>
        public int? MaxHistoryInMonths
        {
            get { return m_MaxHistoryInMonths; }
            set
            {
                m_MaxHistoryInMonths = value;
                // Runs in the background with the new value. Setting null makes Cleanup return
                // without deleting anything.
                CleanupAsync();
            }
        }

        /// <summary>
        /// Adds a trace entry for the current processing.
        /// </summary>
        /// <param name="entry">The instance of <see cref="AppTraceEntry" /> to add.</param>
        public void AddEntry(AppTraceEntry entry)
        {
            lock (m_EntriesLock)
            {
                // Category 0 is the debug category. These entries live only in the bounded
                // in-memory list and are never saved.
                if ((entry.TraceCategory == AppTraceCategoryId.Debug))
                {
                    m_DebugEntries.AddLast(entry);
                    if (m_DebugEntries.Count > m_MaxDebugEntries)
                    {
                        m_DebugEntries.RemoveFirst();
                    }
                }
                else
                {
                    // Assumes Ids arrive in increasing order. The early exits in GetLatestTraces
                    // rely on this.
                    m_LatestNonDebugId = entry.Id;
                    m_NewEntries.Add(entry);
                    if ((m_NewEntries.Count >= m_MaxNewEntriesBeforeSave))
                    {
                        // Runs without waiting. m_IsSaveTriggered keeps repeated calls at the
                        // threshold from queuing more saves.
                        SaveAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of traces sorted from oldest to newest.
        /// </summary>
        /// <param name="categories">The filter for class of categories to return or <c>null</c> to get all trace
        /// categories.</param>
        /// <param name="maxCount">The max count of trace entries to return</param>
        /// <param name="lastId">Only entries with Id greater than the given id are included</param>
        public IEnumerable<AppTraceEntry> GetLatestTraces(int[] categories, int maxCount, long?
            lastId)
        {
            // The file lock is taken first so that a save cannot move entries from memory to files
            // while this reads both.
            lock (m_FileLock)
            {
                LogFileNameInfo referenceFileNameInfo = null;
                List<AppTraceEntry> traces = new List<AppTraceEntry>();

                if ((!lastId.HasValue))
                {
                    // -1 means everything is newer. The later Id checks assume Ids are never
                    // negative.
                    lastId = -1;
                }

                bool continueAfterImmediateTraces = true;
                lock (m_EntriesLock)
                {
                    // When debug categories are excluded and the caller already has the newest
                    // non-debug Id, nothing newer exists, so the empty list is returned.
                    if (((!IncludeDebugCategories(categories) && m_LatestNonDebugId.HasValue)
                                    && (lastId.Value >= m_LatestNonDebugId.Value)))
                    {
                        return traces;
                    }

                    // Walks from newest to oldest, so the stop at lastId or maxCount keeps the
                    // newest entries.
                    foreach (AppTraceEntry record in m_NewEntries.Cast<AppTraceEntry>().Reverse())
                    {
                        if ((record.Id <= lastId.GetValueOrDefault()
                                        && lastId.HasValue))
                        {
                            continueAfterImmediateTraces = false;
                            break;
                        }

                        if ((IsInCategory(record, categories)))
                        {
                            traces.Add(record);
                        }

                        if ((traces.Count == maxCount))
                        {
                            continueAfterImmediateTraces = false;
                            break;
                        }
                    }

                    // Every entry newer than lastId is still in memory, so reading the files would
                    // only find older ones.
                    if (((m_LatestNonDebugId.HasValue && (lastId.Value >= m_LatestNonDebugId.Value))))
                    {
                        // For every ID after the latest non-debug ID, the log file is unchanged. There are no debug entries in the log
                        // file.
                        continueAfterImmediateTraces = false;
                    }
                }

                // Walks files from newest to oldest. Each file is also read in reverse, so traces
                // stay newest-first.
                while (continueAfterImmediateTraces
                            && (traces.Count < maxCount))
                {
                    referenceFileNameInfo = LogStorageFileAccess.GetLogFileBefore(m_LogsDirectory, referenceFileNameInfo);
                    if ((referenceFileNameInfo == null))
                    {
                        break;
                    }

                    foreach (AppTraceEntry record in LogStorageFileAccess.LoadFile(m_LogsDirectory, referenceFileNameInfo).Reverse())
                    {
                        if ((record.Id <= lastId.GetValueOrDefault()
                                        && lastId.HasValue))
                        {
                            break;
                        }

                        if ((IsInCategory(record, categories)))
                        {
                            traces.Add(record);
                        }

                        if ((traces.Count >= maxCount))
                        {
                            break;
                        }
                    }
                }

                if ((IncludeDebugCategories(categories)))
                {
                    lock (m_EntriesLock)
                    {
                        // Merges the collected entries with the debug buffer and sorts ascending
                        // by Id. Union removes duplicates by reference. Only the newest maxCount
                        // are kept: with 2500 candidates and maxCount 500, the first 2000 are
                        // skipped.
                        IOrderedEnumerable<AppTraceEntry> debugTraces = traces.Union(m_DebugEntries).Where(b => (b.Id > lastId.Value)).OrderBy(a => a.Id);
                        traces = debugTraces.Skip(Math.Max(0, debugTraces.Count() - maxCount)).ToList();
                    }
                }
                else
                {
                    // traces was built newest-first, so reversing gives the documented
                    // oldest-to-newest order.
                    traces.Reverse();
                }

                return traces;
            }
        }

        /// <summary>
        /// Returns a list of traces sorted from oldest to newest.
        /// </summary>
        /// <param name="categories">The filter for class of categories to return or <c>null</c> to get all trace 
        /// categories.</param>
        /// <param name="maxCount">The max count of trace entries to return</param>
        /// <param name="lastId">Only entries with Id lower than the given id are included</param>
        public IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long?
            lastId)
        {
            lock (m_FileLock)
            {
                List<AppTraceEntry> traces = new List<AppTraceEntry>();
                lock (m_EntriesLock)
                {
                    // Newest first. Entries at or above lastId are skipped, so paging moves
                    // further into the past.
                    foreach (AppTraceEntry record in m_NewEntries.Cast<AppTraceEntry>().Reverse())
                    {
                        if ((lastId.HasValue && record.Id >= lastId.GetValueOrDefault())) continue;

                        if ((IsInCategory(record, categories)))
                        {
                            traces.Add(record);
                        }

                        if ((traces.Count == maxCount))
                        {
                            break;
                        }
                    }
                }

                LogFileNameInfo referenceFileNameInfo = null;
                while ((traces.Count < maxCount))
                {
                    referenceFileNameInfo = LogStorageFileAccess.GetLogFileBefore(m_LogsDirectory, referenceFileNameInfo);
                    if ((referenceFileNameInfo == null))
                    {
                        break;
                    }

                    long smallestId;
                    // A cached smallest Id that is at or above lastId means the whole file is
                    // newer than the page boundary, so it is skipped without loading.
                    if (m_SmallestIds.TryGetValue(referenceFileNameInfo, out smallestId))
                    {
                        if (lastId.HasValue && smallestId >= lastId.GetValueOrDefault())
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // -1 marks that the smallest Id is unknown and the file has to be read to
                        // learn it.
                        smallestId = -1;
                    }

                    IEnumerable<AppTraceEntry> entries = LogStorageFileAccess.LoadFile(m_LogsDirectory, referenceFileNameInfo);

                    if (smallestId < 0)
                    {
                        AppTraceEntry first = entries.FirstOrDefault();
                        if (first != null)
                        {
                            smallestId = first.Id;
                            // Remove before Add, because Dictionary.Add throws if the key already
                            // exists.
                            m_SmallestIds.Remove(referenceFileNameInfo);
                            m_SmallestIds.Add(referenceFileNameInfo, smallestId);
                        }
                        else
                        {
                            // An empty file, or one that failed to load, is treated as wholly
                            // newer, so it is skipped when lastId is set. This value is not
                            // cached.
                            smallestId = long.MaxValue;
                        }

                        if ((lastId.HasValue && smallestId >= lastId.GetValueOrDefault()))
                        {
                            continue;
                        }
                    }

                    foreach (AppTraceEntry record in entries.Reverse())
                    {
                        if ((lastId.HasValue && record.Id >= lastId.GetValueOrDefault()))
                        {
                            continue;
                        }

                        if ((IsInCategory(record, categories)))
                        {
                            traces.Add(record);
                        }

                        if ((traces.Count == maxCount))
                        {
                            break;
                        }
                    }
                }

                // Collected newest-first. Reversing gives oldest-to-newest.
                traces.Reverse();
                return traces;
            }
        }

        /// <summary>
        /// Gets the highest log ID of all persisted entries. 
        /// </summary>
        public long? GetLatestPersistenceTraceId()
        {
            lock (m_FileLock)
            {
                // A null reference means the newest month file.
                LogFileNameInfo referenceFileNameInfo = LogStorageFileAccess.GetLogFileBefore(m_LogsDirectory, null);
                if ((referenceFileNameInfo == null))
                {
                    return null;
                }

                // The last entry in a file is taken as its highest Id, since entries are appended
                // in order.
                AppTraceEntry last = LogStorageFileAccess.LoadFile(m_LogsDirectory, referenceFileNameInfo).LastOrDefault();
                if ((last != null))
                {
                    return last.Id;
                }

                return null;
            }
        }

        /// <summary>
        /// Saves all new entries in files. This method updates existing files as needed.
        /// </summary>
        public void Save()
        {
            lock (m_FileLock)
            {
                AppTraceEntry[] newEntries;
                lock (m_EntriesLock)
                {
                    // This extra lock on the list itself sits inside m_EntriesLock. AddEntry does
                    // not take it.
                    lock (m_NewEntries)
                    {
                        newEntries = m_NewEntries.ToArray();
                        m_NewEntries.Clear();
                    }
                }

                if ((newEntries.Length == 0))
                {
                    return;
                }

                try
                {
                    // Failures are only traced. The drained entries are not put back in memory.
                    LogStorageFileAccess.SaveNewTraces(newEntries, m_LogsDirectory);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex, "Save");
                }

                CleanupAsync();
            }
        }

        private Task CleanupAsync()
        {
            return Task.Run(() => Cleanup());
        }

        private void Cleanup()
        {
            if ((!m_MaxHistoryInMonths.HasValue))
            {
                return;
            }

            LogFileNameInfo referenceFileNameInfo = null;
            while (true)
            {
                referenceFileNameInfo = LogStorageFileAccess.GetLogFileBefore(m_LogsDirectory, referenceFileNameInfo);
                if ((referenceFileNameInfo == null))
                {
                    break;
                }

                DateTime fileDate = new DateTime(referenceFileNameInfo.Year, referenceFileNameInfo.Month, 1);
                // Months are estimated as 30 days, with one month of extra margin. With
                // MaxHistoryInMonths = 3, a file is deleted once its first day is more than 120
                // days ago.
                if (((((DateTime.Now - fileDate).TotalDays / 30) > (m_MaxHistoryInMonths.Value + 1))))
                {
                    try
                    {
                        lock (m_FileLock)
                        {
                            // The lock is held per file so that readers never see a file disappear
                            // halfway through a read.
                            File.Delete(LogStorageFileAccess.GetLogFilePath(m_LogsDirectory, referenceFileNameInfo.Year, referenceFileNameInfo.Month));
                        }
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex, "Cleanup");
                    }
                }
            }
        }

        private bool IsInCategory(AppTraceEntry entry, int[] categories)
        {
            // A null or empty filter lets every category through.
            if ((!SharedUtilities.AnyAllowNull(categories)))
            {
                return true;
            }

            return categories.Contains(entry.TraceCategory);
        }

        private static bool IncludeDebugCategories(int[] categories)
        {
            // Only null counts as "all" here. An empty array includes debug in IsInCategory but
            // not in this check.
            return ((categories == null)
                        || categories.Contains(AppTraceCategoryId.Debug));
        }

        private void SaveAsync()
        {
            if ((!m_IsSaveTriggered))
            {
                m_IsSaveTriggered = true;
                Task.Run(() =>
                    {
                        // The flag is cleared before saving, so entries added during the save can
                        // trigger another save.
                        m_IsSaveTriggered = false;
                        Save();
                    });
            }
        }
    }
}
