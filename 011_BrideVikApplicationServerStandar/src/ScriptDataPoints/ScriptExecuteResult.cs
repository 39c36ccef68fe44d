/*
 * Carries the outcome of a script run: either a single return value with optional error text, or
 * an array of out-parameter values. Each value carries its own quality.
 */
using System;
using System.Diagnostics;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    [DebuggerDisplay("{ToString()}")]
    public sealed class ScriptExecuteResult
    {
        #region Construction

        /// <summary>
        /// HasError follows the error text, so null or empty text means no error.
        /// OutParameterResults stays null.
        /// </summary>
        public ScriptExecuteResult(ScriptExecuteResultValue returnResult, string? errorText = null)
        {
            ReturnResult = returnResult;
            ErrorText = errorText;

            HasError = !string.IsNullOrEmpty(ErrorText);
        }

        /// <summary>
        /// ReturnResult and ErrorText stay null, and HasError is always false.
        /// </summary>
        public ScriptExecuteResult(ScriptExecuteResultValue[] invariantResults)
        {
            OutParameterResults = invariantResults;
            HasError = false;
        }

        #endregion Construction

        #region Public Properties

        public ScriptExecuteResultValue? ReturnResult { get; }

        public ScriptExecuteResultValue[]? OutParameterResults { get; }

        public string? ErrorText { get; }

        public bool HasError { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Shows only the error text, so a successful result displays with nothing after the equals
        /// sign.
        /// </summary>
        public override string ToString()
        {
            return "ScriptExecuteResult: ErrorText=" + ErrorText;
        }

        #endregion Public Methods
    }

    public class ScriptExecuteResultValue
    {
        #region Construction

        public ScriptExecuteResultValue(object? value, ScriptExecuteResultValueQualityType qualityType)
        {
            DotNetValue = value;

            QualityType = qualityType;
        }

        #endregion Construction

        #region Public Properties

        public object? DotNetValue { get; }

        public ScriptExecuteResultValueQualityType QualityType { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns null instead of throwing when conversion fails, so callers must treat null as a
        /// failed conversion.
        /// </summary>
        public string? GetValueAsInvariantString()
        {
            try
            {
                return ScriptDataPointUtilities.ConvertToInvariantString(DotNetValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion Public Methods
    }
}
