/*
 * Keeps a time-ordered buffer of history samples and lets a reader fetch either everything or only
 * what was added since its last read. AddNewItems appends samples that are no older than the
 * newest one held. For each call that added anything, it bumps a counter and records where that
 * batch ended. TakeLatestHistoryItems maps a counter value the reader sent back to that end index
 * and returns what follows it. The reading and writing members all lock the same instance, so the
 * items and the batch records change together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace BrideVik.Online.OpcUa.Standard
{
    public class HistoryList
    {
        /// <summary>
        /// Ties a modification id to the index of the last item its batch added; the id is stored
        /// as invariant-culture text so it can be compared with the string a reader sends back.
        /// </summary>
        public class ModificationIdInfo
        {
            public string ModificationId { get; private set; }
            public int EndAddedIndex { get; set; }

            public ModificationIdInfo(int modificationId, int endAddedIndex)
            {
                ModificationId = modificationId.ToString(CultureInfo.InvariantCulture);
                EndAddedIndex = endAddedIndex;
            }
        }

        private readonly List<HistoryItem> m_ListItems;
        private readonly List<ModificationIdInfo> m_ModificationIdInfos;
        private int m_ModificationId;

        public HistoryList()
        {
            m_ListItems = new List<HistoryItem>();
            m_ModificationIdInfos = new List<ModificationIdInfo>();
        }

        // Returns number of items stored in this list
        public int Count
        {
            get
            {
                lock (this)
                {
                    return m_ListItems.Count;
                }
            }
        }

        // Returns items stored in this list
        public HistoryListContent TakeLatestHistoryItems(int maxCount, string lastModificationId = null)
        {
            lock (this)
            {
                string currentModificationId = m_ModificationId.ToString(CultureInfo.InvariantCulture);

                IEnumerable<HistoryItem> results = null;

                HistoryListContentType contentType = HistoryListContentType.AllItems;

                if (!string.IsNullOrEmpty(lastModificationId))
                {
                    ModificationIdInfo modIdInfo = m_ModificationIdInfos.FirstOrDefault(a => (a.ModificationId == lastModificationId));
                    if (modIdInfo != null)
                    {
                        int itemCount = m_ListItems.Count;

                        int count = modIdInfo.EndAddedIndex;

                        // Skip(itemCount - nComparedIndex) reduces to Skip(EndAddedIndex + 1).
                        // With 10 items and EndAddedIndex 4, nComparedIndex is 5 and the items at
                        // indexes 5 to 9 are returned.
                        int nComparedIndex = m_ListItems.Count - count - 1;

                        results = m_ListItems.Skip(itemCount - nComparedIndex).ToList();

                        contentType = HistoryListContentType.AddedItems;
                    }
                }

                // An empty, unknown or aged-out id falls back to the whole list, reported as
                // AllItems.
                if (results == null)
                {
                    results = m_ListItems;
                }

                // Keeps only the newest maxCount items: 12 results with maxCount 5 give offset 7,
                // so the last 5 are returned.
                var offset = results.Count() - maxCount;
                if (offset <= 0)
                {
                    return new HistoryListContent(contentType, currentModificationId, results.ToArray());
                }

                return new HistoryListContent(contentType, currentModificationId, results.Skip(offset).ToArray());
            }
        }

        public DateTime? GetLatestTimeStamp()
        {
            lock (this)
            {
                if (m_ListItems.Count == 0)
                {
                    return null;
                }

                return m_ListItems.Last().TimeStamp;
            }
        }

        public void AddNewItems(List<HistoryItem> newItems)
        {
            lock (this)
            {
                int prevItemCount = m_ListItems.Count;

                // Monitor locks are reentrant, so calling the locking GetLatestTimeStamp from
                // inside this lock does not block.
                DateTime? latestTimeStamp = GetLatestTimeStamp();
                DateTime? newLatestTimeStamp = latestTimeStamp;

                foreach (var item in newItems)
                {
                    // Until an item is accepted, items older than the stored newest are dropped
                    // silently and equal timestamps pass. After that, each item must not be older
                    // than the last accepted one, or it is traced and skipped. Example: stored
                    // 10:00 and input 09:59, 10:00, 10:05, 10:03 adds 10:00 and 10:05 and traces
                    // once.
                    if (latestTimeStamp.HasValue && item.TimeStamp < latestTimeStamp.Value)
                    {
                        continue;
                    }

                    latestTimeStamp = null;

                    if (newLatestTimeStamp.HasValue && newLatestTimeStamp.Value > item.TimeStamp)
                    {
                        Trace.WriteLine("Order error");
                        continue;
                    }

                    newLatestTimeStamp = item.TimeStamp;

                    m_ListItems.Add(item);
                }

                int curItemCount = m_ListItems.Count;
                // If nothing was accepted, the modification id stays unchanged, so readers see no
                // new batch.
                if (curItemCount == prevItemCount)
                {
                    return;
                }

                m_ModificationId++;

                // Records this batch's last index. Only the 30 newest batches are kept, so an
                // older id gets all items.
                m_ModificationIdInfos.Add(new ModificationIdInfo(m_ModificationId, (curItemCount - 1)));

                if (m_ModificationIdInfos.Count > 30)
                {
                    m_ModificationIdInfos.RemoveAt(0);
                }

                const int MaxItemsCount = 10000;

                // Caps the buffer at 10000 by removing the oldest items and shifting each recorded
                // index by the same amount. A batch whose index falls to zero or below is
                // forgotten.
                int remove = m_ListItems.Count - MaxItemsCount;
                if (remove > 0)
                {
                    m_ListItems.RemoveRange(0, remove);

                    foreach (var modIdInfo in m_ModificationIdInfos.ToArray())
                    {
                        modIdInfo.EndAddedIndex -= remove;
                        if (modIdInfo.EndAddedIndex <= 0)
                        {
                            m_ModificationIdInfos.Remove(modIdInfo);
                        }
                    }
                }
            }
        }
    }
}
