/*
 * Wraps a configured read script, write script or both in JavaScript functions and exposes them as
 * one data point. The constructor picks which functions to build from the configured type and
 * gathers every data point they depend on. GetValue works on parameter values the caller has
 * already read: it folds their access states into one result before running the read script.
 * SetValueAsync fetches its own inputs through the context, runs the write script with the
 * converted input value, and passes the script's out values to the context to write to their
 * target data points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public sealed class ScriptDataPoint {
        /// <summary>
        /// Shared with both script functions: they use its engine and diagnosis access, and
        /// SetValueAsync uses it to read and write data points.
        /// </summary>
        readonly IScriptDataPointContext m_Context;

        /// <summary>
        /// Null when the type is SetScript; GetValue then returns Failure without running a script.
        /// </summary>
        readonly ScriptFunction m_GetFunction;
        /// <summary>
        /// Null when the type is GetScript; SetValueAsync then returns an error result.
        /// </summary>
        readonly ScriptFunction m_SetFunction;
        readonly ScriptDataPointInfo m_ScriptDataPointInfo;
        readonly string m_DiagnosisName;
        /// <summary>
        /// Built once in the constructor: every read-script input, then each write-script input
        /// whose data point is not yet listed.
        /// </summary>
        public IEnumerable<ScriptDataPointParameterInfo> AllDependentDataPoints { get; }
        /// <summary>
        /// Empty rather than null for a write-only data point, so callers can enumerate it without
        /// a check.
        /// </summary>
        public IEnumerable<ScriptDataPointParameterInfo> GetFunctionInParameters => m_GetFunction?.DataPointInParameters ?? Enumerable.Empty<ScriptDataPointParameterInfo>();

        public ScriptDataPoint([NotNull] IScriptDataPointContext context, [NotNull] ScriptDataPointInfo scriptDataPointInfo, [NotNull] string diagnosisName) {
            if (context == null)
                throw new ArgumentNullException(nameof (context));
            if (scriptDataPointInfo == null)
                throw new ArgumentNullException(nameof (scriptDataPointInfo));
            m_Context = context ?? throw new ArgumentNullException(nameof (context));
            m_ScriptDataPointInfo = scriptDataPointInfo ?? throw new ArgumentNullException(nameof (scriptDataPointInfo));
            m_DiagnosisName = diagnosisName ?? throw new ArgumentNullException(nameof (diagnosisName));
            // Each enum case builds only the functions it needs. Any other value throws, so a
            // constructed instance always has at least one function.
            switch (m_ScriptDataPointInfo.Type) {
                case ScriptDataPointType.GetScript:
                    m_GetFunction = new ScriptFunction(context, ScriptFunctionType.ReadValue, m_ScriptDataPointInfo.ReadScript, m_DiagnosisName);
                    break;
                case ScriptDataPointType.GetSetScript:
                    m_GetFunction = new ScriptFunction(context, ScriptFunctionType.ReadValue, m_ScriptDataPointInfo.ReadScript, m_DiagnosisName);
                    m_SetFunction = new ScriptFunction(context, ScriptFunctionType.WriteValue, m_ScriptDataPointInfo.WriteScript, m_DiagnosisName);
                    break;
                case ScriptDataPointType.SetScript:
                    m_SetFunction = new ScriptFunction(context, ScriptFunctionType.WriteValue, m_ScriptDataPointInfo.WriteScript, m_DiagnosisName);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // ToList builds the merged list once, so enumerating the property later does not redo
            // the merge.
            var allDependentDataPoints = MergeParameters(m_GetFunction?.DataPointInParameters, m_SetFunction?.DataPointInParameters).ToList();
            AllDependentDataPoints = allDependentDataPoints;
        }
    
        public StatusValue GetValue([NotNull] ScriptParameterValue[] scriptDataPointParameters) {
            if (scriptDataPointParameters == null)
                throw new ArgumentNullException(nameof (scriptDataPointParameters));
            // Before the script runs, all parameter access states are folded into one state. A
            // failed read takes priority over a pending one.
            if (SharedUtilities.AnyAllowNull(scriptDataPointParameters)) {
                var accessStatePending = false;
                var accessStateFailed = false;
                // The loop stops at the first state that is neither Pending nor Succeeded.
                // Example: [Pending, Failure] gives Failure, and [Succeeded, Pending] gives
                // Pending.
                foreach (var other in scriptDataPointParameters) {
                    var accessState = (AccessState) other.AccessState;
                    if (accessState == AccessState.Pending) {
                        accessStatePending = true;
                    } else if (accessState != AccessState.Succeeded) {
                        accessStateFailed = true;
                        break;
                    }
                }

                if (accessStateFailed)
                    return new StatusValue {
                        AccessState = AccessState.Failure
                    };

                if (accessStatePending)
                    return new StatusValue {
                        AccessState = AccessState.Pending
                    };
            }

            // A write-only data point cannot be read, so the result is Failure with the value "0".
            if (m_GetFunction == null)
                return new StatusValue {Value = "0", AccessState = AccessState.Failure};

            var scriptExecuteResult = m_GetFunction.Execute(scriptDataPointParameters);

            if (scriptExecuteResult.HasError)
                return new StatusValue {
                    AccessState = AccessState.Failure
                };

            // A script result of Undefined or ConversionError quality becomes Failure, and its
            // value string is still passed along.
            return new StatusValue {
                AccessState = scriptExecuteResult.ReturnResult.QualityType == ScriptExecuteResultValueQualityType.Good ? AccessState.Succeeded : AccessState.Failure,
                Value = scriptExecuteResult.ReturnResult.GetValueAsInvariantString()
            };
        }


        public async Task<SetValuesResult> SetValueAsync(string invariantInputValue, object dataPointAccessContext, CancellationToken cancellationToken) {
            if (m_SetFunction == null)
                return SetControlValuesResultHelper.CreateErrorResult("Write function not available", SetControlValuesResult.Unclear);
            // A missing in-parameter list becomes an empty array, so the context call below gets
            // an empty request.
            var dataPointInParameters            = (m_SetFunction.DataPointInParameters?.ToArray() ?? Array.Empty<ScriptDataPointParameterInfo>());
            var scriptDataPointParameterValues   = await m_Context.GetScriptDataPointInParameterValuesAsync(dataPointInParameters, dataPointAccessContext, cancellationToken);
            // The incoming string is converted to this data point's source type, for example "1"
            // to true for Bool. It is then passed to the script as its leading input value.
            var scriptFunctionInitialInParameter = ScriptDataPointUtilities.ConvertFromInvariantString(invariantInputValue, m_ScriptDataPointInfo.SourceValueType);
            var scriptExecuteResult              = m_SetFunction.Execute(scriptDataPointParameterValues, scriptFunctionInitialInParameter);
            if (scriptExecuteResult == null || scriptExecuteResult.HasError)
                return SetControlValuesResultHelper.CreateErrorResult("Execute error: " + (scriptExecuteResult?.ErrorText ?? "Unknown execute error"), SetControlValuesResult.Unclear);
            var outParameters = m_SetFunction.DataPointOutParameters.ToArray();
            // The script must return exactly one value of Good quality for each declared out
            // parameter. Example: two out parameters with results [Good, Undefined] give an error,
            // and nothing is written.
            if (scriptExecuteResult.OutParameterResults == null || scriptExecuteResult.OutParameterResults.Length != outParameters.Length || scriptExecuteResult.OutParameterResults.Any(a => a.QualityType != ScriptExecuteResultValueQualityType.Good))
                return SetControlValuesResultHelper.CreateErrorResult("Out parameters not defined or calculation error", SetControlValuesResult.Unclear);

            // Each out parameter's data point receives the matching result at the same position,
            // converted to an invariant string.
            var ret = await m_Context.SetDataPointValuesDirectlyAsync(outParameters.Select(a => a.DataPoint).ToArray(), scriptExecuteResult.OutParameterResults.Select(a => a.GetValueAsInvariantString()).ToArray(), dataPointAccessContext, cancellationToken);

            return ret;
        }
        /// <summary>
        /// Every read-script parameter is kept as given. A write-script parameter is added only
        /// when no listed entry has an equal DataPoint, so a point read by both scripts appears
        /// once.
        /// </summary>
        IEnumerable<ScriptDataPointParameterInfo> MergeParameters(IEnumerable<ScriptDataPointParameterInfo> getParameters, IEnumerable<ScriptDataPointParameterInfo> setParameters) {
            var allParameters = new List<ScriptDataPointParameterInfo>();
            if(getParameters != null)
                allParameters.AddRange(getParameters);
            if (setParameters != null)
                foreach (var setParameter in setParameters)
                    if (allParameters.FirstOrDefault(a => a.DataPoint == setParameter.DataPoint) == null)
                        allParameters.Add(setParameter);
            return allParameters;
        }
        /// <summary>
        /// Used by the DebuggerDisplay attribute on the class, so a debugger view shows the name,
        /// source value type and script type.
        /// </summary>
        public override string ToString() {
            return
                $"{nameof (ScriptDataPoint)}" + $": {m_DiagnosisName}: {nameof (m_ScriptDataPointInfo.SourceValueType)}={m_ScriptDataPointInfo.SourceValueType}, ScriptType={m_ScriptDataPointInfo.Type}";
        }
    }

}
