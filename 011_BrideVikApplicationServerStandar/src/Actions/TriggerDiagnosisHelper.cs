/*
 * Records trigger errors in the diagnosis tree. SetError writes the text with the current local
 * time to the TriggerActionLastErrorText property of the ExtendedFunctions root object and
 * registers it as an active error. SetErrorIfInvalid does this only when the data point diagnosis
 * helper returns non-empty text for failed values.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public static class TriggerDiagnosisHelper
    {
        public static void SetError(
            IDiagnosisAccess diagnosisAccess,
            [NotNull] String errorText)
        {
            // A null diagnosis access skips error recording without any error.
            if (diagnosisAccess == null)
                return;

            var diagnosObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.ExtendedFunctions, null);
            var timeStamp = DateTime.Now;

            // Locking the root object keeps the property write and the error registration together
            // for concurrent callers that take the same lock.
            lock (diagnosObject)
            {
                diagnosObject.SetPropertyValue((int)ExtendedFunctionsPropertyIdType.TriggerActionLastErrorText, timeStamp, errorText);

                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.ExtendedFunctions, null, (int)ExtendedFunctionsPropertyIdType.TriggerActionLastErrorText, errorText);
            }
        }

        public static void SetErrorIfInvalid(
            IDiagnosisAccess diagnosisAccess,
            string[] dataPointNames,
            StatusValue[] values)
        {
            var errorText = DataPointDiagnosisHelper.GetFailedDataPointsTextOrNull(dataPointNames, values);

            if (!String.IsNullOrEmpty(errorText))
                SetError(diagnosisAccess, errorText);
        }
    }
}
