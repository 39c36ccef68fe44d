/*
 * Serves data table reads. Requests are split between those answered by a DataPointValueRecorder
 * and those read from end points through the base cache, and DataTableDataPointsReader merges the
 * two result sets. For each end point result, the client's last modification id is compared with
 * the cached ids to decide whether to send nothing, only the last change or the full table. Tables
 * are trimmed to the newest m_MaxDataTableRowCount rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.GlobalActions;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public sealed class DataTableDataPointCache : DataPointValueCacheBase<DataTableOnlineDataPointValue>
    {
        /// <summary>
        /// Volatile because UpdateMaxDataTableRowCount can change it while the poll thread and
        /// readers use it; each new online point takes the value current when it is created.
        /// </summary>
        private volatile int m_MaxDataTableRowCount;

        public DataTableDataPointCache(IEnumerable<IManagedEndPointAccess> managedEndPoints, int maxDataTableRowCount, [NotNull] IReadOnlyDictionary<string, DataPointInfo> dataPointInfos, IDiagnosisAccess diagnosisAccess)
          : base(managedEndPoints, dataPointInfos, diagnosisAccess)
        {
            m_MaxDataTableRowCount = maxDataTableRowCount;
        }

        public void UpdateMaxDataTableRowCount(int newMaxRowCount)
        {
            m_MaxDataTableRowCount = newMaxRowCount;
        }

        /// <summary>
        /// Returns an empty array once disposed, and null when any read throws; the exception is
        /// only traced.
        /// </summary>
        public DataTableValue[] GetDataTables(DataTableDataPoint[] dataPoints, [NotNull] DataPointAccessContext context, bool forceReadWithoutPolling, DataPointValueRecorder dataPointValueRecorder = null, int? customTimeoutInMilliseconds = null)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (IsDisposed)
                return Array.Empty<DataTableValue>();

            DataTableDataPointsReader.SplitDataTableDataPoints(dataPoints, dataPointValueRecorder, out var readableDataTableValues, out var recorderDataTableValues);

            DataTableValue[] readableDataTables;
            DataTableValue[] recordDataTables;

            try
            {
                // Without a custom timeout, the base default of 4000 ms applies.
                readableDataTables = ReadEndPointDataTableValues(readableDataTableValues.ToArray(), context, forceReadWithoutPolling, customTimeoutInMilliseconds ?? DataTableDataPointCache.GetValueTimeoutInMilliseconds);
                recordDataTables = DataTableDataPointsReader.GetDataPointRecorderDataPoints(recorderDataTableValues.ToArray(), dataPointValueRecorder, m_MaxDataTableRowCount);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return null;
            }

            return DataTableDataPointsReader.MergeDataTableValues(dataPoints, recorderDataTableValues, readableDataTables, recordDataTables);
        }

        private DataTableValue[] ReadEndPointDataTableValues(DataTableDataPoint[] dataPoints, DataPointAccessContext context, bool forceReadWithoutPolling, int timeoutInMilliseconds)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (dataPoints == null || !dataPoints.Any())
                return Array.Empty<DataTableValue>();

            // Each table request becomes a request info carrying its modification id and
            // parameters. The returned array lines up index by index with dataPoints.
            OnlineDataPoint<DataTableOnlineDataPointValue>[] onlineDataPoints = GetOnlineDataPoints(dataPoints.Select(a => new DataPointRequestInfo(a.DataPoint, a.LastModificiationId, a.Parameters)).ToArray(),
                                                                                                    context, forceReadWithoutPolling, timeoutInMilliseconds);

            DataTableValue[] dataTables = new DataTableValue[dataPoints.Length];

            for (int n = 0; n < dataPoints.Length; n++)
            {
                OnlineDataPoint<DataTableOnlineDataPointValue> onlineDataPoint = onlineDataPoints[n];
                // Unknown names leave a null slot in the returned tables.
                if (onlineDataPoint != null)
                {
                    string clientLastModificationId = dataPoints[n].LastModificiationId;

                    dataTables[n] = CreateDataTableValue(clientLastModificationId, onlineDataPoint, m_MaxDataTableRowCount);
                    onlineDataPoint.SetLastAccessedOnToNow();
                }
            }

            return dataTables;
        }

        protected override OnlineDataPoint<DataTableOnlineDataPointValue> CreateOnlineDataPoint(DataPointRequestInfo requestInfo, DataPointInfo dataPointInfo, DataPointAccessContext context)
        {
            // A system data point is read for this request only, so it asks its end point for the
            // changes since the client's id.
            return new DataTableValueOnlineDataPoint(dataPointInfo, context, m_MaxDataTableRowCount, dataPointInfo.IsSystemDataPoint ? requestInfo.LastModificiationId : null, requestInfo.Parameters);
        }

        protected override void UpdateOnlineDataPointValuesDirect(IEnumerable<OnlineDataPoint<DataTableOnlineDataPointValue>> onlineDataPoints, int timeoutInMilliseconds)
        {
            // The cast holds because CreateOnlineDataPoint only makes
            // DataTableValueOnlineDataPoint instances; null entries pass through the cast.
            DataTableDataPointsReader.GetValues(onlineDataPoints.Cast<DataTableValueOnlineDataPoint>().ToArray(), timeoutInMilliseconds);
        }

        private static DataTableValue CreateDataTableValue(string clientLastModificationId, OnlineDataPoint<DataTableOnlineDataPointValue> onlineDataPoint, int maxDataTableRowCount)
        {
            OnlineDataPoint<DataTableOnlineDataPointValue>.DataPointValue dataPointValue = onlineDataPoint.GetDataPointValueInternal();
            DataTableOnlineDataPointValue optimizedValues = dataPointValue.Value;

            // With no cached value yet, only the access state is returned.
            if (optimizedValues == null)
            {
                return new DataTableValue { AccessState = dataPointValue.AccessState };
            }

            if (dataPointValue.AccessState == AccessState.Succeeded)
            {
                string currentModificationId = optimizedValues.CurrentModificationId;
                IEnumerable<string[]> modificationDataTable;
                DataTableModificationType modificationType;

                // Client id equal to the current id gives NothingChanged with no rows. Client id
                // equal to the id before the last change gives only that change's rows and type.
                // Anything else, including an empty id, gives the full table as Reset. With last
                // "7" and current "8", client "8" gets nothing, "7" gets the change and "5" gets
                // everything.
                if (!string.IsNullOrEmpty(clientLastModificationId) && clientLastModificationId == optimizedValues.CurrentModificationId)
                {
                    modificationDataTable = null;
                    modificationType = DataTableModificationType.NothingChanged;
                }
                else if (!string.IsNullOrEmpty(clientLastModificationId) && clientLastModificationId == optimizedValues.LastModificationId)
                {
                    modificationDataTable = optimizedValues.ModificationDataTable;
                    modificationType = optimizedValues.LastModificationType;
                }
                else
                {
                    modificationDataTable = optimizedValues.FullDataTable;
                    modificationType = DataTableModificationType.Reset;
                }

                if (modificationDataTable != null)
                {
                    string[][] arrayDataTable = modificationDataTable as string[][] ?? modificationDataTable.ToArray();
                    // Keeps the newest rows from the end: 120 rows with a limit of 100 skip the
                    // first 20. A limit of 0 or below yields no rows.
                    if (arrayDataTable.Length > maxDataTableRowCount)
                        modificationDataTable = arrayDataTable.Skip(Math.Max(0, arrayDataTable.Length - maxDataTableRowCount)).ToArray();
                }

                return new DataTableValue { AccessState = dataPointValue.AccessState, ModificationType = modificationType, ModificationId = currentModificationId, DataTable = modificationDataTable };
            }
            
                // Any access state other than Succeeded returns only the state, without the cached
                // rows.
                return new DataTableValue { AccessState = dataPointValue.AccessState };
        }
    }
}
