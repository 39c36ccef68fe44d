/*
 * Reads and assembles data-table datapoint values, which come from two sources: endpoint reads and
 * a DataPointValueRecorder. SplitDataTableDataPoints divides a request into endpoint and recording
 * datapoints. GetValuesAsync and GetDataPointRecorderDataPoints obtain the values for each part,
 * and MergeDataTableValues puts the results back into request order. CreateDataTableValue turns an
 * online value into an incremental or a full table answer, depending on the modification id the
 * client last saw, and trims it to a row limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.GlobalActions;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
	public static class DataTableDataPointsReader
	{
		#region Private Methods

		/// <summary>
		/// Chooses one of three answers from the client's last modification id. If it equals the
		/// current id, the answer is NothingChanged with no rows. If it equals the previous id,
		/// only the modification rows are sent, with the last modification type. Anything else,
		/// including null or empty, sends the full table marked Reset. Example: with current id "7"
		/// and last id "6", client "7" gets nothing, client "6" gets the delta and client "5" gets
		/// everything.
		/// </summary>
		private static DataTableValue CreateDataTableValue(string clientLastModificationId, OnlineDataPoint<DataTableOnlineDataPointValue> onlineDataPoint, int maxDataTableRowCount)
		{
			var value = onlineDataPoint.GetDataPointValueInternal();
			var onlineValue = value.Value;
			// Without an online value there is nothing to send, so only the access state is
			// returned.
			if (onlineValue == null)
			{
				return new DataTableValue { AccessState = value.AccessState };
			}
			if (value.AccessState == AccessState.Succeeded)
			{
				var currentModificationId = onlineValue.CurrentModificationId;
				IEnumerable<string[]> dataTable;
				DataTableModificationType modificationType; 
				
				// current id is still valid - values are still up-to-date
				if (!string.IsNullOrEmpty(clientLastModificationId) && clientLastModificationId == onlineValue.CurrentModificationId)
				{
					dataTable = null;
					modificationType = DataTableModificationType.NothingChanged;
				}
				// only a new added row will be send to caller
				else if (!string.IsNullOrEmpty(clientLastModificationId) && clientLastModificationId == onlineValue.LastModificationId)
				{
					dataTable = onlineValue.ModificationDataTable;
					modificationType = onlineValue.LastModificationType;
				}
				// client lastmodificationid is not valid -> get full datatable
				else
				{
					dataTable = onlineValue.FullDataTable;
					modificationType = DataTableModificationType.Reset;
				}
				// Trimming keeps the last maxDataTableRowCount rows. With 120 rows and a limit of
				// 100, skipCount is 20 and rows 20 to 119 remain. An existing string[][] is used
				// directly; any other sequence is copied into an array once.
				if (dataTable != null)
				{
					// limit rows count
					var array = dataTable as string[][] ?? dataTable.ToArray();
					if (array.Length > maxDataTableRowCount)
					{
						// remove oldest entries
						var skipCount = Math.Max(0, array.Length - maxDataTableRowCount);
						dataTable = array.Skip(skipCount).ToArray();
					}
				}

				return new DataTableValue
				{
					AccessState = value.AccessState,
					ModificationType = modificationType,
					ModificationId = currentModificationId,
					DataTable = dataTable
				};
			}
			// A failed read returns only its access state, with no id, type or rows.
			return new DataTableValue { AccessState = value.AccessState, };
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Blocks the caller on GetValuesAsync through AwaitWithoutSynchronizationContextHelper.
		/// The same timeout bounds the wait and is also given to the read itself.
		/// </summary>
		public static void GetValues(IEnumerable<DataTableValueOnlineDataPoint> onlineDataPoints, int timeoutInMilliseconds)
        {
            using (var awaitHelper = new AwaitWithoutSynchronizationContextHelper())
            {
	            Task task =  GetValuesAsync(onlineDataPoints, timeoutInMilliseconds);
	            awaitHelper.Await(task, timeoutInMilliseconds);
            }
        }

        public static async Task GetValuesAsync(IEnumerable<DataTableValueOnlineDataPoint> onlineDataPoints, int timeoutInMilliseconds)
        {
            // The sequence is materialized once. Null or empty input returns without calling
            // GenericDataPointsReader.
            var dataPoints = onlineDataPoints?.ToArray();
            if ((dataPoints == null) || !dataPoints.Any())
            {
                return;
            }

            await GenericDataPointsReader.GetValuesAsync(dataPoints, timeoutInMilliseconds, null);
        }

        /// <summary>
        /// Both lists are always created, even for null input, and each keeps the input order,
        /// which MergeDataTableValues relies on. Without a recorder, every datapoint counts as an
        /// endpoint datapoint.
        /// </summary>
        public static void SplitDataTableDataPoints(DataTableDataPoint[] dataPoints, DataPointValueRecorder dataPointValueRecorder, out List<DataTableDataPoint> endPointDataPoints, out List<DataTableDataPoint> recordingDataPoints)
        {
            endPointDataPoints = new List<DataTableDataPoint>();
            recordingDataPoints = new List<DataTableDataPoint>();

            if (dataPoints == null)
                return;

            foreach (var dataPoint in dataPoints)
            {
                // special DataPointValueRecorderDataPoint
                if (dataPointValueRecorder?.IsRecordingDataTableDataPoint(dataPoint.DataPoint) == true)
                    recordingDataPoints.Add(dataPoint);
                // normal DataTable
                else
                    endPointDataPoints.Add(dataPoint);
            }
        }

        /// <summary>
        /// Returns one value per recording datapoint in input order, each taken from the recorder
        /// with that datapoint's last modification id and the row limit. A null list or a null
        /// recorder yields an empty array.
        /// </summary>
        public static DataTableValue[] GetDataPointRecorderDataPoints(DataTableDataPoint[] recordingDataPoints, DataPointValueRecorder dataPointValueRecorder, int maxDataTableRowCount)
        {
            var recorderDataTables = new List<DataTableValue>();
            if ((recordingDataPoints != null) && (dataPointValueRecorder != null))
            {
                foreach (var recordingDataPoint in recordingDataPoints)
                    recorderDataTables.Add(
                        dataPointValueRecorder.GetDataTableValue(recordingDataPoint.DataPoint, recordingDataPoint.LastModificiationId, maxDataTableRowCount));
            }
            return recorderDataTables.ToArray();
        }

        public static DataTableValue[] MergeDataTableValues(DataTableDataPoint[] dataPoints, [NotNull] List<DataTableDataPoint> recordingDataPoints, [NotNull] DataTableValue[] endPointValues, [NotNull] DataTableValue[] recordingValues)
        {
            if (recordingDataPoints == null)
            {
                throw new ArgumentNullException(nameof(recordingDataPoints));
            }
            if (endPointValues == null)
            {
                throw new ArgumentNullException(nameof(endPointValues));
            }
            if (recordingValues == null)
            {
                throw new ArgumentNullException(nameof(recordingValues));
            }

            if (dataPoints == null)
            {
                // After the argument checks, a null request yields an empty array.
                return Array.Empty<DataTableValue>();
            }

            // Walks the request in order and takes the next value from the recording array or the
            // endpoint array, depending on membership. Example: request [A, B, C] with B recorded,
            // endpoint values [vA, vC] and recording values [vB] give [vA, vB, vC].
            var combinedValues = new DataTableValue[dataPoints.Length];
            int recordingIndex = 0, endpointIndex = 0;

            for (int i = 0; i < dataPoints.Length; i++)
            {
                bool isRecordingDataPoint = recordingDataPoints.Contains(dataPoints[i]);
                var value = (DataTableValue)null;

                if (isRecordingDataPoint)
                {
                    if ((recordingValues != null) && (recordingIndex < recordingValues.Length))
                    {
                        value = recordingValues[recordingIndex];
                        recordingIndex++;
                    }
                }
                else
                {
                    if ((endPointValues != null) && (endpointIndex < endPointValues.Length))
                    {
                        value = endPointValues[endpointIndex];
                        endpointIndex++;
                    }
                }
                // Note: Added becaused received null reference, this could be related to the return type of GetValues in IEndPointAccess interface
                if (value == null)
                {
                    // A missing or null value becomes NotAvailable, so the result always has one
                    // non-null entry per requested datapoint.
                    value = new DataTableValue() { AccessState = AccessState.NotAvailable };
                }
                combinedValues[i] = value;
            }

            return combinedValues;
        }

        #endregion Public Methods
    }
}
