/*
 * Keeps the newest archived message rows in memory so clients can poll for rows newer than the
 * last row id they saw. The first ReadMessages loads up to maxCount rows from the
 * SqliteArchiveReader. After that, the MessageAdded handler appends rows written through the
 * SqliteArchiveWriter. Both paths lock the instance and treat the end of the list as the newest
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class ArchivedLatestMessagesCache : IDisposable
    {
        #region private variables

        private readonly SqliteArchiveReader m_Reader;
        private readonly SqliteArchiveWriter m_Writer;
        private readonly int m_MaxCount;
        /// <summary>
        /// Null until the first ReadMessages, and writer events are ignored until then, since the
        /// first load reads the rows from the database.
        /// </summary>
        private List<DataTableRowHolder> m_CachedRows;

        #endregion

        #region Constructors

        public ArchivedLatestMessagesCache([NotNull] SqliteArchiveReader reader, [NotNull] SqliteArchiveWriter writer, int maxCount)
        {
            m_Reader = reader ?? throw new ArgumentNullException(nameof(reader));
            m_Writer = writer ?? throw new ArgumentNullException(nameof(writer));
            m_MaxCount = maxCount;

            m_Writer.MessageAdded += M_Writer_MessageAdded;
        }

        #endregion

        #region Dispose pattern

        public void Dispose()
        {
            m_Writer.MessageAdded -= M_Writer_MessageAdded;
        }

        #endregion

        #region Public methods

        public ReadMessagesResult ReadMessages(long? lastLatestRowId)
        {
            lock (this)
            {
                if (m_CachedRows == null)
                {
                    List<DataTableRowHolder> list = m_Reader.ReadMessages(null, m_MaxCount);
                    m_CachedRows = list == null
                        ? new List<DataTableRowHolder>()
                        : new List<DataTableRowHolder>(list);
                }

                // Incremental read: answers NoModifications when the caller already has the last
                // cached row, and otherwise returns the rows after lastLatestRowId. With an empty
                // cache, lastCachedRowId is null and the equality test is false, so an empty
                // NewRowsAppended result with a null id comes back.
                if (lastLatestRowId != null)
                {
                    long? lastCachedRowId = m_CachedRows.Count <= 0
                        ? (long?)null
                        : m_CachedRows[m_CachedRows.Count - 1].Id;

                    if (lastLatestRowId.Value == lastCachedRowId)
                    {
                        return new ReadMessagesResult(
                            new List<DataTableRowHolder>(),
                            EndPointDataTableModificationType.NoModifications,
                            lastLatestRowId);
                    }

                    var correctRows = new List<DataTableRowHolder>();
                    // Walks from the end and stops at the first row not newer than the caller's
                    // id. For example, cached ids 5, 6, 7, 8 with lastLatestRowId 6 collect 8 and
                    // 7, which Take and Reverse turn into 7, 8, returned with last id 8.
                    for (int i = m_CachedRows.Count - 1; i >= 0; i--)
                    {
                        DataTableRowHolder cacheRow = m_CachedRows[i];
                        if (cacheRow.Id <= lastLatestRowId.Value)
                        {
                            break;
                        }

                        correctRows.Add(cacheRow);
                    }

                    return new ReadMessagesResult(
                        correctRows.Take(m_MaxCount).Reverse().ToList(),
                        EndPointDataTableModificationType.NewRowsAppended,
                        lastCachedRowId);
                }
                else
                {
                    // Full read flagged Reset, returning at most the last maxCount rows. For
                    // example, 120 cached rows with maxCount 100 skip 20 and return the last 100.
                    List<DataTableRowHolder> latestRows = m_CachedRows.Skip(Math.Max(0, m_CachedRows.Count - m_MaxCount)).ToList();
                    long? lastCachedRowId = latestRows.Count <= 0
                        ? (long?)null
                        : latestRows[latestRows.Count - 1].Id;

                    return new ReadMessagesResult(
                        latestRows,
                        EndPointDataTableModificationType.Reset,
                        lastCachedRowId);
                }
            }
        }

        private void M_Writer_MessageAdded(object sender, SqliteArchiveWriter.MessageAddedEventArgs e)
        {
            lock (this)
            {
                if (m_CachedRows != null)
                {
                    long rowId = UniqueRowId.GetLongId(e.DatabaseId.Year, e.DatabaseId.Month, e.Message.Id);
                    m_CachedRows.Add(new DataTableRowHolder(rowId, e.Message.GetTableRowData(rowId)));

                    // Trims only after more than 20 extra rows have built up, so the cache can
                    // hold up to maxCount + 20 rows. With maxCount 100, the 121st row gives
                    // removeCount 21 and cuts the list back to 100, oldest rows first.
                    int removeCount = m_CachedRows.Count - m_MaxCount;
                    if (removeCount > 20)
                    {
                        m_CachedRows.RemoveRange(0, removeCount);
                    }
                }
            }
        }

        #endregion
    }
}
