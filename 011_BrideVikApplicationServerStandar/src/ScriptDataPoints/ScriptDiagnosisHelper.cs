using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {
    public static class ScriptDiagnosisHelper {
        /// <summary>
        /// A null diagnosis access silently skips reporting. All errors go to the ScriptLastErrorText property of the
        /// ExtendedFunctions root, so each call overwrites the previous text.
        /// </summary>
        public static void SetError(IDiagnosisAccess diagnosisAccess, [NotNull] string errorText) {
            if (diagnosisAccess == null)
                return;
            var diagnosisObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.ExtendedFunctions, null);
            var timestamp = System.DateTime.Now;
            // The lock keeps the stored text and the registered error from being interleaved
            // between concurrent callers.
            lock (diagnosisObject)
            {
                diagnosisObject.SetPropertyValue((int)ExtendedFunctionsPropertyIdType.ScriptLastErrorText, timestamp, errorText);
                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.ExtendedFunctions, null, (int)ExtendedFunctionsPropertyIdType.ScriptLastErrorText, errorText);
            }
        }
    }
}
