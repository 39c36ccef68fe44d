/*
 * Samples configured data points once per second and feeds the values into per-point recordings,
 * alongside a CSV file recorder built from the same value service. The constructor builds a fixed
 * map from "adapter.datapoint" names to RecordingDataPoint objects and then starts a long-running
 * loop. The loop and the query methods read that map without locking, because it never changes
 * after construction. Each pass reads all due and managing values in one batch, reports
 * diagnostics, hands results out by position and performs any clears. Dispose signals the loop to
 * stop, waits for it and then disposes the recordings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public sealed class DataPointValueRecorder : IDisposable
    {
        private readonly Dictionary<string, RecordingDataPoint> m_RecordingDataPoints;
        private readonly ISimpleDataPointValueAccess m_SimpleValueTagService;
        /// <summary>
        /// Manual reset, so once Dispose sets it, every later wait in the loop returns at once and
        /// the loop ends.
        /// </summary>
        private readonly ManualResetEvent m_FinishedEvent;
        private readonly Task m_RunTask;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        private readonly CsvFilesRecorder m_CsvFilesRecorder;
        public const string RecordingsFolderName = "Recordings";
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// endPointAccessData and simpleValueTagService are required. diagnosisAccess may be null,
        /// and the diagnosis helper calls made here then do nothing. A null persistence or an empty
        /// recordings directory leaves every point without file persistence.
        /// </summary>
        public DataPointValueRecorder(EndPointAccessData endPointAccessData,
            ISimpleDataPointValueAccess simpleValueTagService, IDiagnosisAccess diagnosisAccess,
            IDataPointRecordingPersistenceSupport persistence, CsvFilesDataPointRecordingContext csvRecordingContext,
            IEnumerable<CsvFileDataPointRecordingData> dataPointRecordings)
        {
            if (endPointAccessData == null)
            {
                throw new ArgumentNullException("endPointAccessData");
            }
            if (simpleValueTagService == null)
            {
                throw new ArgumentNullException("simpleValueTagService");
            }
            m_SimpleValueTagService = simpleValueTagService;
            m_DiagnosisAccess = diagnosisAccess;
            m_FinishedEvent = new ManualResetEvent(false);
            m_CsvFilesRecorder = new CsvFilesRecorder(csvRecordingContext, dataPointRecordings,
                simpleValueTagService, diagnosisAccess);
            string recordingsDirectory = null;
            if (persistence != null)
            {
                recordingsDirectory = persistence.RecordingsDirectory;
            }
            m_RecordingDataPoints = new Dictionary<string, RecordingDataPoint>();
            foreach (var a in endPointAccessData.Adapters)
            {
                foreach (var dp in a.DataPoints)
                {
                    // Only data points whose additional info is recording data take part, and of
                    // those only the ones with a non-empty RecordingDataPoint.
                    var recordingInfo = dp.AdditionalInfo as DataPointRecordingData;
                    if (recordingInfo != null)
                    {
                        var fullDataTableDataPointName = a.Name + "." + dp.Name;
                        // Recorded Data Point
                        string recordingDataPoint = null;
                        if (!string.IsNullOrEmpty(recordingInfo.RecordingDataPoint))
                        {
                            recordingDataPoint = recordingInfo.RecordingDataPoint;
                        }
                        if (!string.IsNullOrEmpty(recordingDataPoint))
                        {
                            // Persistence
                            RecordingDataPointPersistence persistence2At = null;
                            if (!string.IsNullOrEmpty(recordingsDirectory))
                            {
                                // Date Table Id From Recording Data
                                var id = recordingInfo.PersistenceId;
                                persistence2At = new RecordingDataPointPersistence(
                                    recordingsDirectory, dp.Name, id, recordingDataPoint, diagnosisAccess,
                                    fullDataTableDataPointName);
                            }
                            var recordingDataPointAt = new RecordingDataPoint(
                                new DataPointDescription(a.Name, dp.Name, fullDataTableDataPointName),
                                recordingDataPoint, recordingInfo, persistence2At, diagnosisAccess);
                            // Dictionary.Add throws on a duplicate key. For example, adapter "A.B"
                            // with point "C" and adapter "A" with point "B.C" both give "A.B.C",
                            // and the constructor then fails.
                            m_RecordingDataPoints.Add(fullDataTableDataPointName, recordingDataPointAt);
                        }
                    }
                }
            }
            var hasRecordingDataPoints = m_RecordingDataPoints.Count > 0;
            // The feature is marked configured only when diagnostics exist and at least one point
            // was registered.
            if (diagnosisAccess != null && hasRecordingDataPoints)
            {
                diagnosisAccess.SetFeatureConfigured(ConfiguredFeatureTypes.DataPointRecordings);
            }
            // Started last, after the map is complete, because Run reads the map without
            // synchronisation. LongRunning gives the loop its own thread instead of holding a pool
            // thread.
            m_RunTask = Task.Factory.StartNew(() => Run(), CancellationToken.None, TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }
        /// <summary>
        /// Order matters: the CSV recorder is disposed and the stop event set first, then the loop
        /// is awaited, so no pass still uses the recording points when they are disposed. Because
        /// the method is async void, the caller regains control at the await if the loop is still
        /// running, and IsDisposed becomes true only later. A failure of the loop is traced, not
        /// rethrown.
        /// </summary>
        public async void Dispose()
        {
            m_CsvFilesRecorder.Dispose();
            m_FinishedEvent.Set();
            if (m_RunTask != null)
            {
                try
                {
                    await m_RunTask;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
            foreach (var x in m_RecordingDataPoints.Values)
            {
                x.Dispose();
            }
            IsDisposed = true;
        }
        public IEnumerable<DataPointDescription> GetRecordingDataPoints()
        {
            // Nicht locken da die Recording Data Points in diesem Dictionary seit der Initialisierung nicht mehr
            // geändert werden
            return m_RecordingDataPoints.Values.Select(a => a.DataTableDataPoint);
        }
        // Daten von der Persistence (tatsächlich auf der Platte)
        public void GetRawData(string fullDataTableDataPointName, out DateTime? startedOn,
            out RecordingDataTableRow[] rows)
        {
            // An unknown name is not an error; the caller gets a null start time and an empty row
            // array.
            startedOn = null;
            rows = new RecordingDataTableRow[0];
            RecordingDataPoint rdp;
            if (!m_RecordingDataPoints.TryGetValue(fullDataTableDataPointName, out rdp))
            {
                return;
            }
            rdp.GetRawData(out startedOn, out rows);
        }
        /// <summary>
        /// Applies the same filter as the constructor, so it is true exactly when the constructor
        /// would register at least one recording point, without needing an instance.
        /// </summary>
        public static bool HasRecordingDataPoints(EndPointAccessData endPointAccessData)
        {
            if (endPointAccessData == null)
            {
                throw new ArgumentNullException("endPointAccessData");
            }
            foreach (var a in endPointAccessData.Adapters)
            {
                foreach (var dp in a.DataPoints)
                {
                    var recordingInfo = dp.AdditionalInfo as DataPointRecordingData;
                    if (recordingInfo != null && !string.IsNullOrEmpty(recordingInfo.RecordingDataPoint))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Daten die zum Anzeigen an die View gesendet werden

        public DataTableValue GetDataTableValue(string fullDataPointName, string lastModificationId, int? maxRowCount = null)
        {
            RecordingDataPoint rdp;
            // An unknown name yields an empty value marked OnlineDataPointChannelDoesNotExist
            // rather than an exception. A known name delegates with the caller's last modification
            // id and optional row limit.
            if (!m_RecordingDataPoints.TryGetValue(fullDataPointName, out rdp))
            {
                return new DataTableValue()
                {
                    AccessState = AccessState.OnlineDataPointChannelDoesNotExist
                };
            }
            return rdp.GetDataTableValue(lastModificationId, maxRowCount);
        }
        public bool IsRecordingDataTableDataPoint(string fullDataPointName)
        {
            return m_RecordingDataPoints.ContainsKey(fullDataPointName);
        }
        /// <summary>
        /// Paced by a tick count: the target time advances by exactly 1000 ms per pass, so time
        /// spent inside a pass does not build up as drift.
        /// </summary>
        private void Run()
        {
            var now = SharedUtilities.GetTickCount64();
            // With no recording points the loop never starts, and Dispose's await completes at
            // once.
            if (m_RecordingDataPoints.Count == 0)
            {
                return;
            }
            do
            {
                var dueRecordingDataPoints = new List<RecordingDataPoint>();
                // Every point is told that a second passed, whether due or not; only those
                // reporting a required value are read.
                foreach (var rdp in m_RecordingDataPoints.Values)
                {
                    // Sekunde ist vergangen
                    rdp.SecondEllapsed();
                    // Wird neuer Wert benötigt
                    if (rdp.IsNewValueRequired())
                    {
                        dueRecordingDataPoints.Add(rdp);
                    }
                }
                // IDataPointValueAccess (SimpleDataPointValueTagService) - ReadValues
                var tagNames = new List<string>();
                // The order of names fixes the layout of the result array: first one name per due
                // point in due order, then each point's managing data points in dictionary order.
                // For example, due points D1 and D2, point A with three managing points and point
                // B with one give [D1, D2, A1, A2, A3, B1].
                if (dueRecordingDataPoints.Count > 0)
                {
                    // Von den benötigten Daten
                    tagNames.AddRange(dueRecordingDataPoints.Select(a => a.FullRecordingDataPointName));
                }
                foreach (var rdp2 in m_RecordingDataPoints.Values)
                {
                    // Von den Data Points bei ManagingDataPoints
                    if (rdp2.ManagingDataPointsCount > 0)
                    {
                        tagNames.AddRange(rdp2.ManagingDataPoints.Select(a => a.Name));
                    }
                }
                // Datapoint abzufragen
                var sw = new DiagnosisStopWatch();
                StatusValue[] values = null;
                var tagNamesArray = tagNames.ToArray();
                string dataPointErrorText = null;
                // A single batched read. An exception is traced and its message becomes the error
                // text, so the loop keeps running.
                try
                {
                    // Alle benötigten Datapoint Werte auf einmal abfragen
                    values = m_SimpleValueTagService.ReadValues(tagNamesArray);
                }
                catch (Exception ex)
                {
                    dataPointErrorText = ex.Message;
                    AppTracer.WriteLine(ex);
                }
                // A null result without an exception gets a generic error text. A non-null result
                // is checked name by name for failed reads.
                if (values == null)
                {
                    if (dataPointErrorText == null)
                    {
                        dataPointErrorText = "Errors while reading datapoints";
                    }
                }
                else
                {
                    // Content weist gültige Werte aus - Test ob diese Werte OK is
                    var failedDataPointsText = DataPointDiagnosisHelper.GetFailedDataPointsTextOrNull(tagNamesArray, values);
                    if (!string.IsNullOrEmpty(failedDataPointsText))
                    {
                        dataPointErrorText = failedDataPointsText;
                    }
                }
                // Only a non-empty error text is written as the last error, but poll figures are
                // written on every pass, failed ones included.
                if (!string.IsNullOrEmpty(dataPointErrorText))
                {
                    DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, dataPointErrorText);
                }
                DataPointRecordingDiagnosisHelper.SetPollDiagnosis(m_DiagnosisAccess, tagNamesArray,
                    sw.GetElapsedTimeInMilliseconds());
                if (values != null)
                {
                    var i = 0;
                    // values[0] up to the due count belong to the due points by index. A null
                    // value or one that did not succeed is dropped, so that point gets no new
                    // value this pass. i ends at the due count, the start of the managing values.
                    for (; i < dueRecordingDataPoints.Count; i++)
                    {
                        var value = values[i];
                        if (value != null)
                        {
                            if (value.AccessState == AccessState.Succeeded)
                            {
                                dueRecordingDataPoints[i].AddNewValue(value.Value);
                            }
                        }
                    }
                    // Walks the map in the same order used when collecting names, so each point
                    // takes the next ManagingDataPointsCount values. In the example, A gets
                    // values[2..4] and B gets values[5].
                    foreach (var b in m_RecordingDataPoints.Values)
                    {
                        if (b.ManagingDataPointsCount > 0)
                        {
                            b.UpdateManagingDataPointValues(values.Skip(i).Take(b.ManagingDataPointsCount).ToArray());
                            i += b.ManagingDataPointsCount;
                        }
                    }
                }
                // Evaluate ManagingDataPoint within each RecordingDataPoint to update State
                // Evaluate whether a clear is required
                foreach (var c in m_RecordingDataPoints.Values)
                {
                    // Clear checks run on every pass, even after a failed read. After clearing, a
                    // configured reset value is written to the clear data point, and a failed
                    // write is only traced.
                    if (c.IsClearRequired())
                    {
                        c.Clear();
                        if (!string.IsNullOrEmpty(c.RecordingInfo.Clear.ResetValue))
                        {
                            try
                            {
                                m_SimpleValueTagService.WriteValues(
                                    new string[]
                                    {
                                        c.RecordingInfo.Clear.DataPoint
                                    },
                                    new string[]
                                    {
                                        c.RecordingInfo.Clear.ResetValue
                                    });
                            }
                            catch (Exception ex)
                            {
                                AppTracer.WriteLine(ex);
                            }
                        }
                    }
                }
                // Example: a pass starting at tick 5000 targets 6000. If it ends at 5300 the wait
                // is 700 ms. If it ends at 6200, diff is -200 and the event is only polled, so the
                // next pass starts at once and targets 7000.
                now += 1000L;
                var diff = now - SharedUtilities.GetTickCount64();
                bool isDisposed;
                if (diff > 0)
                {
                    isDisposed = m_FinishedEvent.WaitOne((int)diff);
                }
                else
                {
                    isDisposed = m_FinishedEvent.WaitOne(0);
                }
                // A set event means Dispose was called, which ends the loop.
                if (isDisposed)
                {
                    break;
                }
            }
            while (true);
        }
    }
}
