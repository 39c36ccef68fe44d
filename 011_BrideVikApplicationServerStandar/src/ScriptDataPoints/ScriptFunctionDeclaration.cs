/*
 * Describes the two kinds of script function, read and write, and renders their signature as
 * display text.
 */
using System;
using System.Collections.Generic;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    public sealed class ScriptFunctionDeclaration
    {
        #region Construction

        /// <summary>
        /// Read functions return the value and take no input. Write functions ignore the return
        /// value and receive the value through a parameter named writeValue. Any other function
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        public ScriptFunctionDeclaration(ScriptFunctionType functionType)
        {
            FunctionType = functionType;

            switch (functionType)
            {
                case ScriptFunctionType.ReadValue:
                    IsReturnValueUsed = true;

                    DiplayFunctionName = "read";

                    break;

                case ScriptFunctionType.WriteValue:
                    IsReturnValueUsed = false;

                    InputParameterNameOrNull = "writeValue";

                    DiplayFunctionName = "write";

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(functionType), functionType, null);
            }
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// True only for WriteValue, the one case that sets an input parameter name.
        /// </summary>
        public bool HasInputValueParameter
        {
            get { return !string.IsNullOrEmpty(InputParameterNameOrNull); }
        }

        public ScriptFunctionType FunctionType { get; }

        public bool IsReturnValueUsed { get; }

        public string DiplayFunctionName { get; }

        public string? InputParameterNameOrNull { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The input parameter comes first, followed by the data point variables in the given
        /// order. Example: a write declaration with dp1 and dp2 gives function write(writeValue,
        /// dp1, dp2), and a read declaration with null gives function read().
        /// </summary>
        public string GetDisplayFunctionDeclaration(IEnumerable<string>? dataPointInParameterVariables)
        {
            var allParameters = new List<string>();

            if (!string.IsNullOrEmpty(InputParameterNameOrNull))
            {
                allParameters.Add(InputParameterNameOrNull!);
            }

            if (dataPointInParameterVariables != null)
            {
                allParameters.AddRange(dataPointInParameterVariables);
            }

            var allParametersText = string.Empty;

            if (allParameters.Count > 0)
            {
                allParametersText = string.Join(", ", allParameters);
            }

            return "function " + DiplayFunctionName + @"(" + allParametersText + @")";
        }

        #endregion Public Methods
    }
}
