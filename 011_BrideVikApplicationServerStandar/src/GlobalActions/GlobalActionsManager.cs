/*
 * Builds the global action services from configuration, creating each helper only when the
 * configuration calls for it. A trigger manager is made for triggers, a connection manager for
 * data point connections, and a value recorder when recording data points or CSV recordings exist.
 * All of them share the same value access and diagnosis objects. Dispose tears them down, and
 * WaitUntilFinishedTask lets a caller wait, for a bounded time, until the trigger manager reports
 * it has finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.Standard.Actions;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public sealed class GlobalActionsManager : IDisposable
    {
        private readonly GlobalActionTriggerManager m_ActionTriggerManager;
        private readonly GlobalDataPointConnectionManager m_DataPointConnectionManager;
        private readonly DataPointValueRecorder m_DataPointValueRecorder;

        /// <summary>
        /// Stays null when no recording was configured, so callers must check it.
        /// </summary>
        public DataPointValueRecorder DataPointValueRecorder
        {
            get { return m_DataPointValueRecorder; }
        }

        public GlobalActionsManager([NotNull] GlobalActionsData globalActionsData, [NotNull] ISimpleDataPointValueAccess simpleDataPointValueAccess, EndPointAccessData endPointAccessData, IDataPointRecordingPersistenceSupport recordingPersistenceSupport, CsvFilesDataPointRecordingContext csvFilesDataPointRecordingContext, IDiagnosisAccess diagnosisAccess)
        {
            if (globalActionsData == null)
                throw new ArgumentNullException(nameof(globalActionsData));
            if (simpleDataPointValueAccess == null)
                throw new ArgumentNullException(nameof(simpleDataPointValueAccess));

            // A null trigger list is treated as empty, and with no triggers the field stays null.
            TriggerData[] triggers = globalActionsData.Triggers ?? new TriggerData[0];
            if (triggers.Length > 0)
            {
                m_ActionTriggerManager = new GlobalActionTriggerManager(triggers, simpleDataPointValueAccess, diagnosisAccess);
            }

            DataPointConnectionData[] dataPointConnections = globalActionsData.DataPointConnections ?? new DataPointConnectionData[0];
            if (dataPointConnections.Length > 0)
            {
                m_DataPointConnectionManager = new GlobalDataPointConnectionManager(simpleDataPointValueAccess, dataPointConnections, diagnosisAccess);
            }

            if (GlobalActions.DataPointValueRecorder.HasRecordingDataPoints(endPointAccessData) || globalActionsData.CsvFileRecordings.AnyAllowNull())
            {
                m_DataPointValueRecorder = new DataPointValueRecorder(endPointAccessData, simpleDataPointValueAccess, diagnosisAccess, recordingPersistenceSupport, csvFilesDataPointRecordingContext, globalActionsData.CsvFileRecordings ?? new CsvFileDataPointRecordingData[0]);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            // Each helper may be null, hence the conditional calls; the order is recorder, then
            // connections, then triggers.
            m_DataPointValueRecorder?.Dispose();

            m_DataPointConnectionManager?.Dispose();

            m_ActionTriggerManager?.Dispose();
        }

        #endregion

        public Task WaitUntilFinishedTask
        {
            get
            {
                // With no triggers there is nothing to wait for, so an already completed task is
                // returned.
                if (m_ActionTriggerManager == null)
                    return Task.CompletedTask;

                // A new token source that cancels after 5000 ms is created on every read of this
                // property.
                return m_ActionTriggerManager.FinishTask.WithCancellation(new CancellationTokenSource(5000).Token, true);
            }
        }
    }
}
