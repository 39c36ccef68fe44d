/*
 * Writes data point recording diagnostics into the diagnosis objects: the last error, figures from
 * the latest poll, per-point load or save times and recorded value counts. Each method returns
 * silently when no diagnosis access is given, so callers can pass null when diagnostics are off.
 * Otherwise it fetches the matching diagnosis object and stamps each property it writes with the
 * current local time.
 */
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using System;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public static class DataPointRecordingDiagnosisHelper
    {
        /// <summary>
        /// Writes the text as the overall last error and registers it as an active error under the
        /// same property id. It holds the root object's lock across both calls, so another thread
        /// that also locks that object cannot run between them.
        /// </summary>
        public static void SetError(IDiagnosisAccess diagnosisAccess, [NotNull] string errorText)
        {
            if (diagnosisAccess == null)
            {
                return;
            }
            var dataPointRecording = diagnosisAccess.GetRootObject(
                DiagnosisObjectType.OverallDataPointRecording, null);
            var now = DateTime.Now;
            lock (dataPointRecording)
            {
                dataPointRecording.SetPropertyValue((int)OverallDataPointRecordingPropertyIdType.GeneralLastErrorText,
                    now, errorText);
                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(
                    DiagnosisObjectType.OverallDataPointRecording,
                    null,
                    (int)OverallDataPointRecordingPropertyIdType.GeneralLastErrorText,
                    errorText);
            }
        }
        /// <summary>
        /// Stores the elapsed poll time, the number of names polled and their friendly names joined
        /// with ", ". For two names the count is 2 and the text is both friendly names separated by
        /// a comma and a space. Unlike SetError, these writes take no lock.
        /// </summary>
        public static void SetPollDiagnosis(IDiagnosisAccess diagnosisAccess,
            string[] dataPointsArray, long elapsedTimeInMilliseconds)
        {
            if (diagnosisAccess == null)
            {
                return;
            }
            var dataPointRecording = diagnosisAccess.GetRootObject(
                DiagnosisObjectType.OverallDataPointRecording, null);
            var now = DateTime.Now;
            dataPointRecording.SetPropertyValue((int)OverallDataPointRecordingPropertyIdType.ReadDataPointsLastTime,
                now, elapsedTimeInMilliseconds);
            dataPointRecording.SetPropertyValue((int)OverallDataPointRecordingPropertyIdType.ReadDataPointsLastCount,
                now, dataPointsArray.Length);
            dataPointRecording.SetPropertyValue((int)OverallDataPointRecordingPropertyIdType.ReadDataPointsLastDataPointsText,
                now, string.Join(", ", dataPointsArray.Select(dp => DataPointUtilities.GetFriendlyName(dp))));
        }
        /// <summary>
        /// Stamps the load or save time of one recording point, found as a child of the overall
        /// recording root by its full adapter.datapoint name. isLoad selects LastLoadTime,
        /// otherwise LastSaveTime, and time is stored as given.
        /// </summary>
        public static void SetAction(IDiagnosisAccess diagnosisAccess,
            string fullDataTableDataPointName, bool isLoad, long time)
        {
            if (diagnosisAccess == null)
            {
                return;
            }
            var dataPointRecording = diagnosisAccess.GetRootObject(DiagnosisObjectType.OverallDataPointRecording, null);
            var dataPointRecordingInstance = dataPointRecording.GetChild(
                new DiagnosisObjectId(DiagnosisObjectType.DataPointRecording, fullDataTableDataPointName));
            var now = DateTime.Now;
            lock (dataPointRecordingInstance)
            {
                DataPointRecordingPropertyIdType propertyId = isLoad ? DataPointRecordingPropertyIdType.LastLoadTime : DataPointRecordingPropertyIdType.LastSaveTime;
                dataPointRecordingInstance.SetPropertyValue(
                    (int)propertyId,
                    now, time);
            }
        }
        /// <summary>
        /// Stores the current recorded value count. The instance is looked up as a child of a root
        /// fetched with the DataPointRecording type and the same full name, not the overall root
        /// that SetAction uses.
        /// </summary>
        public static void UpdateCounter(IDiagnosisAccess diagnosisAccess,
            string fullDataTableDataPointName, int totalCount)
        {
            if (diagnosisAccess == null)
            {
                return;
            }
            var dataPointRecordingInstance = diagnosisAccess.GetRootObject(
                DiagnosisObjectType.DataPointRecording,
                fullDataTableDataPointName).GetChild(new DiagnosisObjectId(
                DiagnosisObjectType.DataPointRecording, fullDataTableDataPointName));
            var now = DateTime.Now;
            lock (dataPointRecordingInstance)
            {
                dataPointRecordingInstance.SetPropertyValue(
                    (int)DataPointRecordingPropertyIdType.CurrentRecordedValuesCount,
                    now, totalCount);
            }
        }
    }
}
