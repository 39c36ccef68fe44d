/*
 * Keeps local data point values in an in-memory dictionary keyed by name and mirrors them into a
 * SQLite file named LocalDataPoints.sqlite in the context's directory. The constructor starts
 * loading existing rows in the background; until that load ends, reads briefly wait and may report
 * that values are still initializing, and writes stay queued. SetValue updates the cache, records
 * the name as pending and schedules a write about two seconds later, so a burst of changes becomes
 * one database pass. Dispose raises Disposing, cancels the scheduled write and flushes whatever is
 * still pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using NotNullAttribute = BrideVik.ApplicationServer.Standard.Annotations.NotNullAttribute;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.ApplicationServer.Standard.LocalDataPoints
{
    public sealed class LocalDataPointPersistenceStorage : IDisposable
    {
        private readonly LocalDataPointContext m_Context;
        /// <summary>
        /// Names changed since the last write, without duplicates; guarded by locking the list
        /// itself.
        /// </summary>
        private readonly List<string> m_PendingWriteLocalDataPoints;
        /// <summary>
        /// Set while a delayed write is waiting, so further SetValue calls do not start more
        /// delays; cleared when the pending list is taken.
        /// </summary>
        private bool m_IsWriteRegistered;
        /// <summary>
        /// Maps a name to its value and row state; IsAdded tells whether a row for the name is
        /// already in the database, which decides between Insert and Update.
        /// </summary>
        private readonly Dictionary<string, LocalDataPointPersistenceInfo> m_LocalDataPointsCache;
        private volatile bool m_IsInitialized;
        private readonly CancellationTokenSource m_DisposedCancellationTokenSource;
        private readonly CancellationToken m_DisposedCancellationToken;

        public event EventHandler Disposing;

        public LocalDataPointPersistenceStorage([NotNull]LocalDataPointContext localDataPointContext)
        {
            m_Context = localDataPointContext ?? throw new ArgumentNullException(nameof(localDataPointContext));

            m_PendingWriteLocalDataPoints = new List<string>();
            m_LocalDataPointsCache = new Dictionary<string, LocalDataPointPersistenceInfo>();

            m_DisposedCancellationTokenSource = new CancellationTokenSource();
            m_DisposedCancellationToken = m_DisposedCancellationTokenSource.Token;

            // Not awaited: the load runs in the background and the constructor returns before it
            // finishes.
            InitializeLocalDataPointsCache();
        }

        #region IDisposable

        public void Dispose()
        {
            DisposeAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Can be called to trigger the write synchronously during application exit.
        /// Note that after DisposeAsync was called this object should be discarded and never used afterwards
        /// </summary>
        public async Task DisposeAsync()
        {
            // Raised first so subscribers can stop using this object before the final flush.
            Disposing?.Invoke(this, EventArgs.Empty);

            try
            {
                // Cancelling wakes a waiting delayed write early; that write then returns without
                // writing, leaving the flush below to do it.
                m_DisposedCancellationTokenSource.Cancel(true);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }

            m_DisposedCancellationTokenSource.Dispose();

            await WritePendingDataPointsAsync().ConfigureAwait(false);
        }

        #endregion

        public StatusValue GetValue([NotNull]string dataPointName, [NotNull]LocalDataPointInfo localDataPointInfo)
        {
            if (dataPointName == null)
                throw new ArgumentNullException(nameof(dataPointName));
            if (localDataPointInfo == null)
                throw new ArgumentNullException(nameof(localDataPointInfo));

            // Worked case: a read just after startup waits 500 ms once, and if the load is still
            // running it returns OnlineDataPointIsStillInitializing instead of a value.
            if (!m_IsInitialized)
            {
                // give it a little time (e.g. during start the local data points should be locked until the first cache load was done)
                Thread.Sleep(500);

                if (!m_IsInitialized)
                {
                    return new StatusValue { AccessState = AccessState.OnlineDataPointIsStillInitializing };
                }
            }

            string currentValue;
            lock (m_LocalDataPointsCache)
            {
                LocalDataPointPersistenceInfo localDataPointPersistenceInfo;
                if (m_LocalDataPointsCache.TryGetValue(dataPointName, out localDataPointPersistenceInfo))
                {
                    currentValue = localDataPointPersistenceInfo.LocalDataPoint.Value;
                }
                else
                {
                    // A name that was never written or stored falls back to the configured initial
                    // value, which is not added to the cache.
                    currentValue = localDataPointInfo.InitValue;
                }
            }

            return new StatusValue { Value = currentValue, AccessState = AccessState.Succeeded };
        }

        public void SetValue(string name, string value)
        {
            // Lock order is the cache, then the pending list; the other methods here take at most
            // one of the two at a time.
            lock (m_LocalDataPointsCache)
            {
                lock (m_PendingWriteLocalDataPoints)
                {
                    if (!m_PendingWriteLocalDataPoints.Contains(name))
                        m_PendingWriteLocalDataPoints.Add(name);

                    LocalDataPointPersistenceInfo localDataPointPersistenceInfo;
                    if (m_LocalDataPointsCache.TryGetValue(name, out localDataPointPersistenceInfo))
                    {
                        localDataPointPersistenceInfo.LocalDataPoint.Value = value;
                    }
                    else
                    {
                        // A new entry starts with IsAdded false, so its first write inserts a row.
                        m_LocalDataPointsCache.Add(name, new LocalDataPointPersistenceInfo(false, new LocalDataPoint { Name = name, Value = value }));
                    }
                }
            }

            // after a little while, write pending changes
            Task.Run(() => { WritePendingDataPointsDelayed(); });
        }

        private async void WritePendingDataPointsDelayed()
        {
            if (m_IsWriteRegistered)
                return;

            m_IsWriteRegistered = true;

            try
            {
                // The token ends the wait early on dispose; the resulting TaskCanceledException is
                // expected and ignored.
                await Task.Delay(2000, m_DisposedCancellationToken);
            }
            catch (TaskCanceledException)
            {
            }

            // Dispose was called, discard this object
            if (m_DisposedCancellationToken.IsCancellationRequested)
                return;

            await WritePendingDataPointsAsync();
        }

        private async Task WritePendingDataPointsAsync()
        {
            // Before the load finishes nothing is written and the pending names stay queued; the
            // load itself calls this again when done.
            if (!m_IsInitialized)
                return;

            // get the list of changed data points
            List<string> updateDataPoints;
            lock (m_PendingWriteLocalDataPoints)
            {
                if (m_PendingWriteLocalDataPoints.Count == 0)
                    return;

                // The names are copied and cleared under the lock, so names added afterwards go to
                // the next write.
                updateDataPoints = m_PendingWriteLocalDataPoints.ToList();
                m_PendingWriteLocalDataPoints.Clear();
                // Clearing the flag here lets the next SetValue schedule a new delayed write.
                m_IsWriteRegistered = false;
            }

            await WritePendingDataPointsAsync(updateDataPoints).ConfigureAwait(false);
        }

        private async Task WritePendingDataPointsAsync(List<string> updateDataPoints)
        {
            if (updateDataPoints.Count == 0)
                return;

            await Task.Run(() =>
            {
                // Holding the cache lock for the whole pass keeps values and IsAdded consistent
                // while rows are written.
                lock (m_LocalDataPointsCache)
                {
                    try
                    {
                        using (SQLiteConnection connection = Open(GetFullFilePath()))
                        {
                            foreach (string name in updateDataPoints)
                            {
                                LocalDataPointPersistenceInfo localDataPointPersistenceInfo = m_LocalDataPointsCache[name];

                                if (localDataPointPersistenceInfo.IsAdded)
                                {
                                    Update(connection, localDataPointPersistenceInfo.LocalDataPoint);
                                }
                                else
                                {
                                    Insert(connection, localDataPointPersistenceInfo.LocalDataPoint);
                                    // Marking the entry added makes later writes of this name
                                    // update the row instead of inserting another.
                                    localDataPointPersistenceInfo.IsAdded = true;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(e);
                    }
                }
            }).ConfigureAwait(false);
        }

        private void Insert(SQLiteConnection connection, LocalDataPoint localDataPoint)
        {
            connection.Insert(localDataPoint);
        }

        private void Update(SQLiteConnection connection, LocalDataPoint localDataPoint)
        {
            connection.Update(localDataPoint);
        }

        private bool IsDatabaseExistent()
        {
            try
            {
                // Any failure building or checking the path counts as no database, so the cache
                // starts empty.
                return File.Exists(GetFullFilePath());
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return false;
            }
        }

        private string GetFullFilePath()
        {
            try
            {
                return Path.Combine(m_Context.LocalDataPointsDirectory, @"LocalDataPoints.sqlite");
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }

        private static SQLiteConnection Open(string databasePath)
        {
            try
            {
                // The directory is created first because SQLite can create the file but not
                // missing folders.
                Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
                var connection = new SQLiteConnection(databasePath, storeDateTimeAsTicks: true);

                // CreateTable creates the table when it does not exist yet, so a fresh file is
                // usable right away.
                connection.CreateTable<LocalDataPoint>();

                return connection;
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }

        private async void InitializeLocalDataPointsCache()
        {
            if (!IsDatabaseExistent())
            {
                m_IsInitialized = true;

                return;
            }

            await Task.Run(() =>
            {
                try
                {
                    using (SQLiteConnection connection = Open(GetFullFilePath()))
                    {
                        LocalDataPoint[] localDataPoints = connection.Table<LocalDataPoint>().ToArray();

                        lock (m_LocalDataPointsCache)
                        {
                            foreach (LocalDataPoint localDataPoint in localDataPoints)
                            {
                                // A name set by SetValue during the load already holds a newer
                                // value, so the stored one is not copied over it.
                                if (!m_LocalDataPointsCache.ContainsKey(localDataPoint.Name))
                                {
                                    m_LocalDataPointsCache.Add(localDataPoint.Name, new LocalDataPointPersistenceInfo(true, localDataPoint));
                                }
                                else if (!m_LocalDataPointsCache[localDataPoint.Name].IsAdded)
                                {
                                    // Taking the row's Id and marking it added makes the pending
                                    // write update that row rather than insert a duplicate name.
                                    m_LocalDataPointsCache[localDataPoint.Name].LocalDataPoint.Id = localDataPoint.Id;
                                    m_LocalDataPointsCache[localDataPoint.Name].IsAdded = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }
                finally
                {
                    // Set in finally so a failed load still unblocks reads and writes.
                    m_IsInitialized = true;
                }
            });

            // write pending changed which can occur meanwhile
            await WritePendingDataPointsAsync();
        }
    }
}
