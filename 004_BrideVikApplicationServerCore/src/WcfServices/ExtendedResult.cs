/*
 * Carries a text and a success flag for an operation and converts them to and from
 * OperationResult. A null OperationResult becomes a failed result with a fixed error text.
 */
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    public class ExtendedResult
    {
        public static ExtendedResult Success
        {
            // Each access builds a new instance with no text, so no caller ever holds a shared
            // object.
            get { return new ExtendedResult(null, true); }
        }

        public string ResultText
        {
            get;
            private set;
        }

        public bool IsSucceeded
        {
            get;
            private set;
        }

        public ExtendedResult(string resultText, bool isSucceeded = false)
        {
            ResultText = resultText;
            IsSucceeded = isSucceeded;
        }

        public OperationResult ToOperationResult()
        {
            return new OperationResult
            {
                ResultText = ResultText,
                IsSucceeded = IsSucceeded
            };
        }

        public static ExtendedResult FromOperationResult(OperationResult result)
        {
            if (result == null)
            {
                // Null input is mapped to a failure rather than raising an exception.
                return new ExtendedResult("Unknown error", false);
            }

            return new ExtendedResult(result.ResultText, result.IsSucceeded);
        }
    }
}
