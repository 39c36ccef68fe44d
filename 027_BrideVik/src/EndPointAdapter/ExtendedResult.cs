/*
 * Wraps a result text and success flag and converts them to and from OperationResult.
 */
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// convinience type for functions that want to return OperationResult information
    /// </summary>
    public class ExtendedResult
    {
        /// <summary>
        /// Each access creates a new successful instance with no text.
        /// </summary>
        public static ExtendedResult Success => new ExtendedResult(null, true);
        public string ResultText { get; private set; }
        public bool IsSucceeded { get; private set; }

        /// <summary>
        /// isSucceeded defaults to false, so a result built from text alone is a failure.
        /// </summary>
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
            // A missing OperationResult is treated as a failure with the text "Unknown error".
            if (result == null)
            {
                return new ExtendedResult("Unknown error");
            }
            return new ExtendedResult(result.ResultText, result.IsSucceeded);
        }
    }
}
