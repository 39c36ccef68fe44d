/*
 * Drives a set of CSV file recorders from one long-running loop that ticks once per second. Each
 * tick collects the recorders that are due and reads the union of their data points in a single
 * call. It then reports read errors and poll timing to the diagnosis access and hands the values
 * to each due recorder. The loop ends when Dispose signals the finished event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.CsvFilesWriter;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public sealed class CsvFilesRecorder : IDisposable
    {
        private readonly CsvFilesDataPointRecordingContext m_CsvFilesContext;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        private readonly List<CsvFileRecorder> m_CsvFileRecorders;
        /// <summary>
        /// Null when no recordings were given; then no loop runs and Dispose has nothing to wait
        /// for.
        /// </summary>
        private readonly Task m_RunTask;
        private readonly ManualResetEvent m_FinishedEvent;
        private readonly ISimpleDataPointValueAccess m_SimpleValueTagService;
        public bool IsDisposed { get; private set; }

        public CsvFilesRecorder([NotNull] CsvFilesDataPointRecordingContext csvFilesContext, [NotNull] IEnumerable<CsvFileDataPointRecordingData> csvFileDataPointRecordings, [NotNull] ISimpleDataPointValueAccess simpleValueTagService, IDiagnosisAccess diagnosisAccess)
        {
            if (csvFilesContext == null)
                throw new ArgumentNullException(nameof(csvFilesContext));

            if (csvFileDataPointRecordings == null)
                throw new ArgumentNullException(nameof(csvFileDataPointRecordings));

            if (simpleValueTagService == null)
                throw new ArgumentNullException(nameof(simpleValueTagService));

            m_CsvFilesContext = csvFilesContext;
            m_DiagnosisAccess = diagnosisAccess;
            m_FinishedEvent = new ManualResetEvent(false);
            m_SimpleValueTagService = simpleValueTagService;

            m_CsvFileRecorders = new List<CsvFileRecorder>();

            foreach (var aggregatedFileRecording in csvFileDataPointRecordings)
            {
                m_CsvFileRecorders.Add(new CsvFileRecorder(csvFilesContext, aggregatedFileRecording, diagnosisAccess));
            }

            if (m_CsvFileRecorders.Count > 0)
            {
                m_RunTask = Task.Factory.StartNew(() =>
                {
                    Run();
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Signals the loop and awaits it; the loop notices the signal only at its next wait, so a
        /// tick in progress finishes first.
        /// </summary>
        public async void Dispose()
        {
            if (m_RunTask != null)
            {
                m_FinishedEvent.Set();
                await m_RunTask;
            }
        }

        private void Run()
        {
            // Deadlines advance in fixed 1000 ms steps from a tick count, so slow ticks do not
            // shift the schedule.
            long nextRunAt = SharedUtilities.GetTickCount64();
            bool isSignaled;

            do
            {
                var fileRecorders = new List<CsvFileRecorder>();

                foreach (var fileRecorder in m_CsvFileRecorders)
                {
                    // Each recorder is ticked before it is asked, so a recorder whose countdown
                    // was just reset to N becomes due N ticks later.
                    fileRecorder.SecondEllapsed();

                    if (fileRecorder.IsNewValueRequired())
                    {
                        fileRecorders.Add(fileRecorder);
                    }
                }

                var allDataPointNames = new List<string>();

                if (fileRecorders.Count > 0)
                {
                    foreach (var fileRecorder in fileRecorders)
                    {
                        allDataPointNames.AddRange(fileRecorder.DataPointNames);
                    }
                }

                // Recorders that share a data point cause only one read of it. When no recorder is
                // due, the read and the poll diagnosis still run with an empty name array.
                allDataPointNames = allDataPointNames.Distinct().ToList();

                var diagnosisStopWatch = new Diagnosis.DiagnosisStopWatch();
                StatusValue[] values = null;
                var allDataPointNamesArray = allDataPointNames.ToArray();
                string errorText = null;
                // Taken before the read and used for every row of this tick, so rows from
                // different recorders share one timestamp.
                var tagTimestamp = DateTime.Now;

                try
                {
                    values = m_SimpleValueTagService.ReadValues(allDataPointNamesArray);
                }
                catch (Exception ex)
                {
                    // The error text is taken in this order: the exception message, then a generic
                    // text when no values came back, then the list of failed data points.
                    errorText = ex.Message;
                    AppTracer.WriteLine(ex);
                }

                if (values == null)
                {
                    if (errorText == null)
                    {
                        errorText = "Errors while reading datapoints";
                    }
                }
                else
                {
                    string failTags = DataPointDiagnosisHelper.GetFailedDataPointsTextOrNull( allDataPointNamesArray, values );

                    if (!string.IsNullOrEmpty(failTags))
                        errorText = failTags;
                }

                if (!string.IsNullOrEmpty(errorText))
                {
                    DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, errorText);
                }

                DataPointRecordingDiagnosisHelper.SetPollDiagnosis(m_DiagnosisAccess, allDataPointNamesArray, diagnosisStopWatch.GetElapsedTimeInMilliseconds());

                Dictionary<string, StatusValue> tagValues = null;

                if (values != null)
                {
                    tagValues = new Dictionary<string, StatusValue>();

                    // Values are paired with names by position, which relies on ReadValues
                    // returning one value per requested name in the same order.
                    for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
                    {
                        tagValues.Add(allDataPointNamesArray[valueIndex], values[valueIndex]);
                    }
                }

                // When the read failed, no row is added, so the due recorders keep a countdown at
                // or below zero and are read again on the next tick.
                if (tagValues != null)
                {
                    foreach (var fileRecorder in fileRecorders)
                    {
                        fileRecorder.AddNewRow(tagTimestamp, tagValues);
                    }
                }

                nextRunAt += 1000L;

                // With the deadline at T+1000 and the tick finished at T+200, the loop waits 800
                // ms. If it finished at T+1300, it only polls the event, and the next deadline of
                // T+2000 lets the loop catch up.
                var waitDurationInMs = nextRunAt - SharedUtilities.GetTickCount64();

                if (waitDurationInMs > 0)
                {
                    isSignaled = m_FinishedEvent.WaitOne((int)waitDurationInMs);
                }
                else
                {
                    isSignaled = m_FinishedEvent.WaitOne(0);
                }
            }
            while (!isSignaled);
        }
    }
}
