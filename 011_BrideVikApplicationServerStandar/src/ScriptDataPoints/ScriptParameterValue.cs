/*
 * Holds a value passed into a script, together with its access state and a name used only in
 * debugging output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    [DebuggerDisplay("{ToString()}")]
    public sealed class ScriptParameterValue
    {
        #region Construction

        public ScriptParameterValue(string? debuggingName, object value, int accessState)
        {
            DebuggingName = debuggingName ?? "";

            Value = value;

            AccessState = accessState;

            // Null and empty names both become Missing, so ToString never shows an empty name.
            if (string.IsNullOrEmpty(DebuggingName))
            {
                DebuggingName = "Missing";
            }
        }

        #endregion Construction

        #region Public Properties

        public string DebuggingName { get; }

        public object Value { get; }

        public int AccessState { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Example: name null, value 5 and state 0 give ScriptParameterValue:
        /// DebuggingName=Missing, Value=5 (Int32), AccessState=0.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + string.Format(": DebuggingName={0}, Value={1} ({2}), AccessState={3}",
                DebuggingName,
                Convert.ToString(Value, CultureInfo.InvariantCulture),
                Value?.GetType().Name,
                AccessState);
        }

        #endregion Public Methods
    }
}
