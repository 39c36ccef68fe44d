/*
 * Keeps a set of watched online data points whose values a background thread rereads every
 * RefreshIntervalInSeconds, so repeated reads are answered from the last polled values.
 * GetOnlineDataPoints finds watched points by an id built from the data point info and access
 * context, creates and reads missing ones at once, and adds them to the watch dictionary; each
 * access stamps the last-access time. The poll loop started in the constructor reads every watched
 * point not already reading. It also drops points idle for more than four seconds unless they are
 * always online, and registers or releases the watch dictionary as a user of each end point.
 * Subclasses supply point creation and the actual read, and Dispose signals the loop to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public abstract class DataPointValueCacheBase<T> : IDisposable where T : class
    {
        /// <summary>
        /// Default read timeout; DataTableDataPointCache falls back to it when the caller gives
        /// none.
        /// </summary>
        internal const int GetValueTimeoutInMilliseconds = 4000;
        /// <summary>
        /// The poll loop drops watched points that are not always online once their last access is
        /// older than this.
        /// </summary>
        private const int m_StopUpdatingAfterIdleInSeconds = 4;
        private const int m_InitialPollingTimeInSeconds = 1;

        private readonly System.Threading.Thread m_Thread;
        /// <summary>
        /// Dispose sets this event to end the poll loop. The loop then disposes it and sets it to
        /// null under lock (this), which is why Dispose also locks and uses ?. to reach it.
        /// </summary>
        private ManualResetEvent m_FinishedEvent;
        /// <summary>
        /// Volatile because the poll thread reads it every cycle while other threads may set it. It
        /// is the cycle length and, times 1000, the read timeout per cycle.
        /// </summary>
        private volatile int m_RefreshIntervalInSeconds;
        private volatile bool m_IsDisposed;

        /// <summary>
        /// Keyed by online data point id and always accessed under a lock on itself. The dictionary
        /// object also serves as the usage token passed to AddUsage and ReleaseUsage.
        /// </summary>
        private readonly Dictionary<string, OnlineDataPoint<T>> m_WatchingOnlineDataPoints;
        /// <summary>
        /// Keyed by end point name and filled only in the constructor, where a duplicate name makes
        /// Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, IManagedEndPointAccess> m_ManagedEndpoints;

        /// <summary>
        /// Called once for each request whose name is found in DataPointInfos.
        /// </summary>
        protected abstract OnlineDataPoint<T> CreateOnlineDataPoint(DataPointRequestInfo requestInfo, DataPointInfo dataPointInfo, DataPointAccessContext context);
        /// <summary>
        /// Called from request threads and from the poll thread. The sequence can contain null
        /// entries for requests whose names were unknown.
        /// </summary>
        protected abstract void UpdateOnlineDataPointValuesDirect(IEnumerable<OnlineDataPoint<T>> onlineDataPoints, int timeoutInMilliseconds);

        /// <summary>
        /// Raised after each poll cycle and each Refresh, on the thread that did the read; not
        /// raised once disposed.
        /// </summary>
        public event EventHandler DataPointsPolled;

        public bool IsDisposed => m_IsDisposed;

        public int RefreshIntervalInSeconds
        {
            get
            {
                return m_RefreshIntervalInSeconds;
            }
            set
            {
                m_RefreshIntervalInSeconds = value;
            }
        }

        public IReadOnlyDictionary<string, DataPointInfo> DataPointInfos { get; }

        protected IDiagnosisAccess DiagnosisAccess { get; }

        protected DataPointValueCacheBase([NotNull]IEnumerable<IManagedEndPointAccess> managedEndPoints, [NotNull]IReadOnlyDictionary<string, DataPointInfo> dataPointInfos, IDiagnosisAccess diagnosisAccess)
        {
            if (managedEndPoints == null)
                throw new ArgumentNullException(nameof(managedEndPoints));

            if (dataPointInfos == null)
                throw new ArgumentNullException(nameof(dataPointInfos));

            m_WatchingOnlineDataPoints = new Dictionary<string, OnlineDataPoint<T>>();
            m_ManagedEndpoints = new Dictionary<string, IManagedEndPointAccess>();
            DiagnosisAccess = diagnosisAccess;

            // Materialised so each end point is added once; a duplicate end point name throws
            // here.
            managedEndPoints.ToList().ForEach(a => m_ManagedEndpoints.Add(a.Name, a));
            DataPointInfos = dataPointInfos;

            RefreshIntervalInSeconds = m_InitialPollingTimeInSeconds;
            m_FinishedEvent = new ManualResetEvent(false);

            // The thread starts while the base constructor runs, when the watch dictionary is
            // still empty, so the first cycle reads nothing. It is a foreground thread and runs
            // until Dispose sets m_FinishedEvent.
            m_Thread = new Thread(PollOnlineDataPointsLoop);
            m_Thread.Start();
        }

        /// <summary>
        /// Only signals the poll loop and does not wait for it to exit; later calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (m_IsDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            AppTracer.WriteLine(GetType().Name + " is disposed now", nameof(Dispose));
            m_IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                AppTracer.WriteLine("Disposing " + GetType().Name, nameof(Dispose));

                // Shares the lock with the loop's disposal of the event so Set never reaches a
                // disposed handle; once the loop has ended the field is null and ?. skips the
                // call.
                lock (this)
                    m_FinishedEvent?.Set();
            }
        }

        /// <summary>
        /// Reads all watched points once, on the calling thread and apart from the poll loop, then
        /// raises DataPointsPolled even if nothing was watched.
        /// </summary>
        public void Refresh()
        {
            List<OnlineDataPoint<T>> watching;

            // The snapshot lets the slow read run without holding the lock while the poll loop or
            // readers change the dictionary.
            lock (m_WatchingOnlineDataPoints)
            {
                watching = m_WatchingOnlineDataPoints.Values.ToList();
            }

            if (watching.Count > 0)
                UpdateOnlineDataPointValuesDirect(watching, m_RefreshIntervalInSeconds * 1000);

            OnDataPointsPolled();
        }

        /// <summary>
        /// Returns one entry per request, in request order; an entry stays null when its name is
        /// missing from DataPointInfos.
        /// </summary>
        protected OnlineDataPoint<T>[] GetOnlineDataPoints(DataPointRequestInfo[] dataPoints, DataPointAccessContext context, bool forceReadWithoutPolling, int timeoutInMilliseconds)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            OnlineDataPoint<T>[] results = new OnlineDataPoint<T>[dataPoints.Length];
            List<DataPointRequestInfo> newDataPointRequestInfos = new List<DataPointRequestInfo>();

            // The normal path reuses watched points and collects misses. With
            // forceReadWithoutPolling every point is created and read afresh, never enters the
            // watch dictionary and is not stamped as accessed.
            if (!forceReadWithoutPolling)
            {
                lock (m_WatchingOnlineDataPoints)
                {
                    int index = 0;
                    foreach (DataPointRequestInfo dataPointRequestInfo in dataPoints)
                    {
                        string dataPointName = dataPointRequestInfo.UniqueDataPointName;

                        DataPointInfos.TryGetValue(dataPointName, out var dataPointInfo);

                        // Unknown names are still queued as misses so the slot filling below stays
                        // aligned; they come back null.
                        if (dataPointInfo == null)
                        {
                            newDataPointRequestInfos.Add(dataPointRequestInfo);
                            index++;
                            continue;
                        }

                        // The poll loop builds ids the same way when it removes idle points, so
                        // lookups and removals agree.
                        string onlineDataPointId = OnlineDataPoint<string>.GetOnlineDataPointId(dataPointInfo, context);

                        m_WatchingOnlineDataPoints.TryGetValue(onlineDataPointId, out var tstOnlineDataPoint);
                        results[index] = tstOnlineDataPoint;

                        if (tstOnlineDataPoint == null)
                            newDataPointRequestInfos.Add(dataPointRequestInfo);

                        index++;
                    }
                }
            }
            else
            {
                results = CreateOnlineDataPoints(dataPoints, context);
                UpdateOnlineDataPointValuesDirect(results, timeoutInMilliseconds);
            }

            // Misses are created, read at once with the caller's timeout and added to the watch
            // list, so even a first request gets a value back.
            OnlineDataPoint<T>[] newOnlineDataPoints = AddNewWatchingOnlineDataPoints(newDataPointRequestInfos.ToArray(), context, timeoutInMilliseconds);
            int numberOfNewOnlineDataPoints = 0;
            // The new points come back in the same order as the misses, so each null slot takes
            // the next one: results [p, null, q, null] with new points n0 and n1 become [p, n0, q,
            // n1].
            for (int n = 0; n < dataPoints.Length; n++)
            {
                if (results[n] != null || newOnlineDataPoints == null)
                    continue;
                results[n] = newOnlineDataPoints[numberOfNewOnlineDataPoints];
                numberOfNewOnlineDataPoints++;
            }

            // The stamp keeps these points from being dropped by the poll loop's idle check.
            if (!forceReadWithoutPolling)
            {
                foreach (OnlineDataPoint<T> onlineDataPoint in results)
                {
                    onlineDataPoint?.SetLastAccessedOnToNow();
                }
            }

            return results;
        }

        private void OnDataPointsPolled()
        {
            if (m_IsDisposed)
                return;

            DataPointsPolled?.Invoke(this, EventArgs.Empty);
        }

        private void PollOnlineDataPointsLoop()
        {
            while (true)
            {
                long startOfCycle = SharedUtilities.GetTickCount64();
                List<OnlineDataPoint<T>> currentlyWatchingOnlineDataPoints;
                // Read without the lock, because this dictionary is written only in the
                // constructor.
                List<IManagedEndPointAccess> currentlyUsedManagedEndpoints = m_ManagedEndpoints.Values.ToList();

                lock (m_WatchingOnlineDataPoints)
                {
                    currentlyWatchingOnlineDataPoints = new List<OnlineDataPoint<T>>(m_WatchingOnlineDataPoints.Values);
                    List<IManagedEndPointAccess> usedManagedEndpoints = currentlyWatchingOnlineDataPoints.Select(a => a.ManagedEndPointAccess).Distinct().ToList();

                    // An end point is registered as used by the watch dictionary while at least
                    // one watched point refers to it, and released when none does. The IsUsedBy
                    // checks keep each registration single.
                    foreach (IManagedEndPointAccess managedEndPointAccess in currentlyUsedManagedEndpoints)
                    {
                        if (!usedManagedEndpoints.Contains(managedEndPointAccess))
                        {
                            if (managedEndPointAccess.IsUsedBy(m_WatchingOnlineDataPoints))
                                managedEndPointAccess.ReleaseUsage(m_WatchingOnlineDataPoints);

                            continue;
                        }

                        if (managedEndPointAccess.IsUsedBy(m_WatchingOnlineDataPoints) == false)
                            managedEndPointAccess.AddUsage(m_WatchingOnlineDataPoints);
                    }
                }

                // The read runs outside the lock on the snapshot; points still busy from another
                // read are skipped rather than read twice.
                if (currentlyWatchingOnlineDataPoints.Count > 0)
                    UpdateOnlineDataPointValuesDirect(currentlyWatchingOnlineDataPoints.Where(a => a.IsReading == false).ToArray(), m_RefreshIntervalInSeconds * 1000);

                if (currentlyWatchingOnlineDataPoints.Count > 0)
                {
                    foreach (OnlineDataPoint<T> onlineDataPoint in currentlyWatchingOnlineDataPoints)
                    {
                        // A point last accessed 5 s ago exceeds the 4 s limit and is removed,
                        // though it still received this cycle's read above.
                        if (!onlineDataPoint.IsAlwaysOnline && DateTime.Now - onlineDataPoint.LastAccessedOn > new TimeSpan(0, 0, 0, m_StopUpdatingAfterIdleInSeconds))
                        {
                            lock (m_WatchingOnlineDataPoints)
                            {
                                string dataPointId = OnlineDataPoint<string>.GetOnlineDataPointId(onlineDataPoint.DataPointInfo, onlineDataPoint.Context.AccessContext);

                                if (m_WatchingOnlineDataPoints.ContainsKey(dataPointId))
                                    m_WatchingOnlineDataPoints.Remove(dataPointId);
                            }
                        }
                    }
                }

                OnDataPointsPolled();
                // Sleeps for the rest of the interval. With a 1 s interval and a 300 ms cycle it
                // waits 700 ms; a cycle longer than the interval gives 0 and the next cycle starts
                // at once.
                int sleepTime = Math.Max(0, (m_RefreshIntervalInSeconds * 1000) - (int)(SharedUtilities.GetTickCount64() - startOfCycle));

                // WaitOne returns true only after Dispose has set the event. The loop then
                // disposes the event and clears the field under the same lock Dispose uses.
                if (m_FinishedEvent.WaitOne(sleepTime))
                {
                    lock (this)
                    {
                        m_FinishedEvent.Dispose();
                        m_FinishedEvent = null;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when there are no requests; otherwise it returns one slot per request, null
        /// for unknown names.
        /// </summary>
        private OnlineDataPoint<T>[] AddNewWatchingOnlineDataPoints(DataPointRequestInfo[] newDataPointRequestInfos, DataPointAccessContext context, int timeoutInMilliseconds)
        {
            if (newDataPointRequestInfos == null || !newDataPointRequestInfos.Any())
                return null;

            OnlineDataPoint<T>[] newOnlineDataPoints = CreateOnlineDataPoints(newDataPointRequestInfos, context);
            // This private token marks the new points' end points as in use while they are read,
            // before they join the watch dictionary; it is released at the end.
            object onlineDataPointsSyncObject = new object();

            if (newOnlineDataPoints.Any())
            {
                foreach (OnlineDataPoint<T> newOnlineDataPoint in newOnlineDataPoints)
                {
                    newOnlineDataPoint?.DataPointInfo.ManagedEndPointAccess.AddUsage(onlineDataPointsSyncObject);
                }
            }

            UpdateOnlineDataPointValuesDirect(newOnlineDataPoints, timeoutInMilliseconds);

            for (int n = 0; n < newOnlineDataPoints.Length; n++)
            {
                OnlineDataPoint<T> onlineDataPoint = newOnlineDataPoints[n];
                // System data points go back to the caller but are never watched, so each request
                // reads them afresh.
                if (onlineDataPoint == null || onlineDataPoint.DataPointInfo.IsSystemDataPoint)
                    continue;

                string dataPointId = onlineDataPoint.DataPointId;

                lock (m_WatchingOnlineDataPoints)
                {
                    // Another thread may have added the same id in the meantime. The existing
                    // watched point then replaces the freshly read one in the result, so each id
                    // has only one instance.
                    if (m_WatchingOnlineDataPoints.TryGetValue(dataPointId, out var existingOnlineDataPoint))
                    {
                        newOnlineDataPoints[n] = existingOnlineDataPoint;
                        existingOnlineDataPoint.SetLastAccessedOnToNow();
                    }
                    else
                    {
                        m_WatchingOnlineDataPoints.Add(dataPointId, onlineDataPoint);
                        onlineDataPoint.DataPointInfo.ManagedEndPointAccess.AddUsage(m_WatchingOnlineDataPoints);
                    }
                }
            }

            if (newOnlineDataPoints.Any())
            {
                foreach (OnlineDataPoint<T> newOnlineDataPoint in newOnlineDataPoints)
                {
                    newOnlineDataPoint?.DataPointInfo.ManagedEndPointAccess.ReleaseUsage(onlineDataPointsSyncObject);
                }
            }

            return newOnlineDataPoints;
        }

        private OnlineDataPoint<T>[] CreateOnlineDataPoints(DataPointRequestInfo[] dataPoints, DataPointAccessContext context)
        {
            OnlineDataPoint<T>[] results = new OnlineDataPoint<T>[dataPoints.Length];
            int index = 0;
            foreach (DataPointRequestInfo requestInfo in dataPoints)
            {
                string dataPointName = requestInfo.UniqueDataPointName;
                if (!string.IsNullOrEmpty(dataPointName))
                {
                    DataPointInfos.TryGetValue(dataPointName, out DataPointInfo dataPointInfo);

                    if (dataPointInfo != null)
                    {
                        OnlineDataPoint<T> onlineDataPoint = CreateOnlineDataPoint(requestInfo, dataPointInfo, context);
                        results[index] = onlineDataPoint;
                    }
                }

                index++;
            }

            return results;
        }
    }
}
