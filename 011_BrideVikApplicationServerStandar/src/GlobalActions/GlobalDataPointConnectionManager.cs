/*
 * Drives data point connections by polling: a timer fires at once and then every second, reads the
 * current value of each connection's source data point in one batch, and hands the paired values
 * to the base class. WriteValues is the override through which target values are written with the
 * same value access. Failures are logged and reported to diagnosis rather than thrown, so one bad
 * round does not stop later ones. Dispose only sets a flag and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Actions;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    internal sealed class GlobalDataPointConnectionManager : DataPointConnectionManagerBase
    {
        private const int m_DataPointConnectionIntervalInMilliseconds = 1000;
        private readonly ISimpleDataPointValueAccess m_DataPointValueAccess;
        private readonly Timer m_Timer;
        private volatile bool m_IsDisposing;
        private bool m_IsWithinTimerCallback;

        public GlobalDataPointConnectionManager([NotNull] ISimpleDataPointValueAccess dataPointValueAccess, [NotNull] IEnumerable<DataPointConnectionData> dataPointConnectionDatas, IDiagnosisAccess diagnosisAccess)
            : base(dataPointConnectionDatas, diagnosisAccess)
        {
            if (dataPointValueAccess == null)
                throw new ArgumentNullException(nameof(dataPointValueAccess));
            if (dataPointConnectionDatas == null)
                throw new ArgumentNullException(nameof(dataPointConnectionDatas));

            m_DataPointValueAccess = dataPointValueAccess;

            // Marks the feature as configured in diagnosis only when a diagnosis object is given
            // and there is at least one connection.
            if (diagnosisAccess != null && dataPointConnectionDatas.AnyAllowNull())
            {
                diagnosisAccess.SetFeatureConfigured(ConfiguredFeatureTypes.DataPointConnections);
            }

            m_Timer = new Timer(DataPointConditionTimerCallback, null, 0, m_DataPointConnectionIntervalInMilliseconds);
        }

        protected override void Dispose(bool disposing)
        {
            // we assume it is okay if we disable evaluation without synchronization here... worst case is the update of an output or so
            m_IsDisposing = true;

            m_Timer.Dispose();
        }

        private void DataPointConditionTimerCallback(object state)
        {
            // Ticks that arrive after Dispose began do nothing.
            if(m_IsDisposing)
                return;

            if (m_IsWithinTimerCallback)
            {
                // when one round takes longer than the norm, skip the next rounds
                return;
            }

            m_IsWithinTimerCallback = true;

            try
            {
                // Both arrays come from enumerating DataPointConnections, so index i in each, and
                // in statusValues, refers to the same connection.
                DataPointConnection[] dataPointConnections = DataPointConnections.ToArray();
                string[] dataPointNames = DataPointConnections.Select(a => a.SourceDataPointName).ToArray();
                StatusValue[] statusValues = m_DataPointValueAccess.ReadValues(dataPointNames);

                DataPointConnectionDiagnosisHelper.SetErrorIfInvalid(DiagnosisAccess, dataPointNames, statusValues);

                List<DataPointConnectionSourceValueData> dataList = new List<DataPointConnectionSourceValueData>();
                // A null read result leaves the list empty, so SetNewSourceValues receives an
                // empty array for that round.
                if (statusValues != null)
                {
                    for (int i = 0; i < dataPointConnections.Length; i++)
                    {
                        // Relies on ReadValues returning one entry per requested name, in request
                        // order.
                        StatusValue statusValue = statusValues[i];
                        DataPointConnection dataPointCondition = dataPointConnections[i];
                        dataList.Add(new DataPointConnectionSourceValueData(dataPointCondition, statusValue));
                    }
                }
                SetNewSourceValues(dataList.ToArray());
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);

                DataPointConnectionDiagnosisHelper.SetError(DiagnosisAccess, "General error: " + e.Message);
            }
            finally
            {
                // Reset in finally so an exception in one round does not block all later rounds.
                m_IsWithinTimerCallback = false;
            }
        }

        protected override void WriteValues(string[] dataPointNames, string[] values)
        {
            try
            {
                // The write is only attempted when both arrays pass AnyAllowNull.
                if (dataPointNames.AnyAllowNull() && values.AnyAllowNull())
                {
                    m_DataPointValueAccess.WriteValues(dataPointNames, values);
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);

                DataPointConnectionDiagnosisHelper.SetError(DiagnosisAccess, "General error: " + e.Message);
            }
        }
    }
}
