/*
 * Helpers for script data points: they read input parameter values from a context and convert
 * values to and from invariant strings. GetScriptDataPointInParameterValuesAsync reads only
 * parameters that name a data point. It maps the results back to the parameter positions and
 * converts successful values using each parameter's source type. A disposable helper clears the
 * current synchronization context while tasks are waited on synchronously.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {
    /// <summary>
    /// Must be used in a using block or disposed explicitly. The constructor clears the thread's
    /// synchronization context and only Dispose restores it.
    /// </summary>
    internal sealed class AwaitWithoutSynchronizationContextHelper : IDisposable {
        readonly SynchronizationContext m_PreviouSynchronizationContext;
    
        public AwaitWithoutSynchronizationContextHelper() {
            m_PreviouSynchronizationContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }
    
        public void Dispose() {
            SynchronizationContext.SetSynchronizationContext(m_PreviouSynchronizationContext);
        }
    
        /// <summary>
        /// Only TaskCanceledException is caught here; any other exception from the wait reaches the
        /// caller.
        /// </summary>
        public void Await(Task t, CancellationToken cancellationToken) {
            try { t.Wait(cancellationToken); }
            catch (TaskCanceledException) { }
        }
    
        /// <summary>
        /// The bool from Wait is discarded, so a timeout and a completed task look the same to the
        /// caller, and every exception is swallowed.
        /// </summary>
        public void Await(Task t, int timeoutInMilliseconds) {
            try { t.Wait(timeoutInMilliseconds); }
            catch (Exception) { }
        }
        /// <summary>
        /// Blocks until the task ends. Any exception the task throws is swallowed.
        /// </summary>
        public void Await(Task t) {
            try { t.Wait(); }
            catch (Exception) { }
        }
    }

    public static class ScriptDataPointContextExtensions {

        public static async Task<ScriptParameterValue[]> GetScriptDataPointInParameterValuesAsync(this IScriptDataPointContext context, IEnumerable<ScriptDataPointParameterInfo> dataPointInParameters, object dataPointContext, CancellationToken cancellationToken) {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            var scriptDataPointParameterInfos = dataPointInParameters?.ToArray();
            // A null or empty parameter list returns an empty array without asking the context for
            // values.
            if (dataPointInParameters == null || !scriptDataPointParameterInfos.Any())
                return Array.Empty<ScriptParameterValue>();

            var statusValues = await GetStatusValuesAlignedAsync(scriptDataPointParameterInfos, context, dataPointContext, cancellationToken);            
            var ret = new List<ScriptParameterValue>();
            for (var i = 0; i < scriptDataPointParameterInfos.Length; i++) {
                var scriptDataPointParameterInfo = scriptDataPointParameterInfos[i];
                // Any parameter whose value was not read successfully gets a null value and keeps
                // its access state as an int. Execute later checks that state.
                var statusValue = statusValues?[i] ?? new StatusValue { AccessState = AccessState.Failure };
                ret.Add(new ScriptParameterValue(
                    scriptDataPointParameterInfo.DataPoint,
                    statusValue.AccessState == AccessState.Succeeded
                        ? ScriptDataPointUtilities.ConvertFromInvariantString(statusValue.Value, scriptDataPointParameterInfo.SourceValueType)
                        : null,
                    (int) statusValue.AccessState));
            }
            return ret.ToArray();
        }

        static async Task<StatusValue[]> GetStatusValuesAlignedAsync(ScriptDataPointParameterInfo[] scriptDataPointParameterInfos, IScriptDataPointContext context, object dataPointContext, CancellationToken cancellationToken) {
            // Each data point is paired with its original index, so results for the queried subset
            // can be put back in place.
            var dataPointsWithIndexes = scriptDataPointParameterInfos.Select((x, i) => (x.DataPoint, i)).ToArray();
            var nonNull = dataPointsWithIndexes.Where(x => x.DataPoint != null).ToArray();
            // Only parameters with a non-null DataPoint are queried. Example: [A, null, B] queries
            // [A, B] and puts the results at positions 0 and 2, while position 1 stays Failure.
            var queriedStatusValues = nonNull.Length == 0 ? Array.Empty<StatusValue>() : await context.GetDataPointValuesDirectlyAsync(nonNull.Select(x => x.DataPoint).ToArray(), dataPointContext, cancellationToken);
            var statusValuesAligned = new StatusValue[scriptDataPointParameterInfos.Length];
            for (var i = 0; i < statusValuesAligned.Length; i++) {
                // The defaults are filled in first, so any position not covered by the query reads
                // as Failure rather than null.
                statusValuesAligned[i] = new StatusValue { AccessState = AccessState.Failure };
            }
            for (var i = 0; i < nonNull.Length; i++) {
                statusValuesAligned[nonNull[i].i] = queriedStatusValues[i];
            }
            return statusValuesAligned;
        }
    }

    public static class ScriptDataPointUtilities {
        /// <summary>
        /// Every failure, including an unparsable Double or an enum value outside the listed cases,
        /// ends in the catch and returns null.
        /// </summary>
        public static object ConvertFromInvariantString(string invariantValue, SourceValueType sourceValueType) {
            try {
                switch (sourceValueType) {
                    case SourceValueType.Double:
                        return double.Parse(invariantValue, CultureInfo.InvariantCulture);
                    case SourceValueType.Bool:
                        // Only the exact string "1" is true. "true", "0" and null all give false.
                        if (invariantValue == "1")
                            return true;
                        return false;
                    case SourceValueType.String:
                        return invariantValue;
                    case SourceValueType.Any:
                        // Numeric text becomes a double and anything else stays a string. Example:
                        // "2.5" gives 2.5, and "abc" gives "abc".
                        return double.TryParse(invariantValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (object) number : invariantValue;
                    case SourceValueType.Unknown:
                        return null;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            } catch (Exception) {
                return null;
            }
        }
    
        public static string ConvertToInvariantString(object value) {
            try {
                // Booleans become "1" or "0", matching what ConvertFromInvariantString accepts for
                // Bool.
                if (value is bool b)
                    value = b ? "1" : "0";
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            } catch (Exception) {
                return null;
            }
        }
    }
}
