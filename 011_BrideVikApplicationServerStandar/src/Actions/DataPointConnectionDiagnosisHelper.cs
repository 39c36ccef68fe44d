/*
 * Reports data point connection problems to the diagnosis system. SetError stores the text with
 * the current local time as property 2 of the ExtendedFunctions root object and registers the same
 * text as an active error in the error log. SetErrorIfInvalid asks DataPointDiagnosisHelper for a
 * text naming failed data points and reports only when that text is non-empty. A null diagnosis
 * access makes both methods do nothing.
 */
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public static class DataPointConnectionDiagnosisHelper
    {
        public static void SetError(IDiagnosisAccess diagnosisAccess, [NotNull] string errorText)
        {
            if (diagnosisAccess == null)
            {
                return;
            }

            const DiagnosisObjectType diagnosisObjectType = DiagnosisObjectType.ExtendedFunctions;
            IDiagnosisObject diagnosisObject = diagnosisAccess.GetRootObject(diagnosisObjectType, null);

            System.DateTime now = System.DateTime.Now;

            // Holding the diagnosis object's lock keeps the property update and the error
            // registration together for any other code that locks the same object.
            lock (diagnosisObject)
            {
                // The same id is used as the property id and as the id of the registered error.
                const int errorTextId = 2;
                diagnosisObject.SetPropertyValue(errorTextId, now, errorText);

                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.ExtendedFunctions, null,
                                                                        errorTextId, errorText);
            }
        }
        
        public static void SetErrorIfInvalid(IDiagnosisAccess diagnosisAccess, string[] dataPointNames, BrideVik.ApplicationServer.Interfaces.StatusValue[] values)
        {
            var text = DataPointDiagnosisHelper.GetFailedDataPointsTextOrNull(dataPointNames, values);
            if (string.IsNullOrEmpty(text) == false)
            {
                SetError(diagnosisAccess, text);
            }
        }
    }
}
