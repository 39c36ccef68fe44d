using System;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    ///     Holds diagnosis helper methods.
    /// </summary>
    public static class MessageDiagnosisHelper
    {
        /// <summary>
        ///     Sets a "general error" to the message system with permanent impact.
        /// </summary>
        /// <param name="diagnosisAccess"></param>
        /// <param name="errorText"></param>
        public static void SetGeneralError([CanBeNull] IDiagnosisAccess diagnosisAccess, [NotNull] string errorText)
        {
            // Without diagnosis access the error is silently dropped; callers need not check for
            // null.
            if (diagnosisAccess == null)
            {
                return;
            }

            IDiagnosisObject messageSystemDiagnosisObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.MessageSystem, null);

            // Local time is used here, unlike the UTC stamps on message events.
            DateTime now = DateTime.Now;

            // The lock on the shared root object keeps the property write and the error-log
            // registration together, so concurrent callers cannot interleave them.
            lock (messageSystemDiagnosisObject)
            {
                // GeneralLastErrorText is the same id registered with the error log below; both must stay
                // in step.
                messageSystemDiagnosisObject.SetPropertyValue((int)MessageSystemPropertyIdType.GeneralLastErrorText, now, errorText);

                diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.MessageSystem, null, (int)MessageSystemPropertyIdType.GeneralLastErrorText, errorText);
            }
        }
    }
}
