/*
 * Builds SetValuesResult objects for write operations: an error carries its text and a result type
 * that defaults to Error, and a success carries no message.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal static class SetControlValuesResultHelper
    {
        /// <summary>
        /// Callers may pass a different result type to report something other than a plain error.
        /// </summary>
        public static SetValuesResult CreateErrorResult(string errorText, SetControlValuesResult resultType = SetControlValuesResult.Error)
        {
            return new SetValuesResult()
            {
                ErrorMessage = errorText,
                ResultType = resultType,
            };
        }

        public static SetValuesResult CreateSucceededResult()
        {
            return new SetValuesResult()
            {
                ErrorMessage = null,
                ResultType = SetControlValuesResult.Success,
            };
        }
    }
}
