/*
 * Reports the outcome of sending a notification. The parameterless constructor means success, and
 * the other constructor records an error message with a result code.
 */
using System;
namespace BrideVik.Web.Interfaces
{
    public class SendNotificationResult
    {
        public SendNotificationResult()
        {
            Result = SendNotificationResultType.Succeeded;
        }

        public SendNotificationResult(string errorMessage, SendNotificationResultType result = SendNotificationResultType.UnknownError)
        {
            // A null message throws here, and the result code defaults to UnknownError.
            if (errorMessage == null) throw new ArgumentNullException(nameof(errorMessage));

            Result = result;
            ErrorMessage = errorMessage;
        }

        public SendNotificationResultType Result { get; set; }

        public string ErrorMessage { get; set; }
    }
}
