/*
 * Caches simple string-valued data points for reading and writing on top of
 * DataPointValueCacheBase. The constructor creates a script context whose parameter access points
 * back at this cache, so scripts read and write other data points through the same instance. Reads
 * fetch online data points from the base class and turn them into status values, filling gaps with
 * Disabled. Writes resolve the names into set infos and hand them to SimpleValueDataPointWriter.
 * The two overrides supply the base class with the simple-value online point type and the direct
 * value reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public sealed class SimpleValueDataPointCache: DataPointValueCacheBase<string>, ISimpleValueDataPointCache
    {
        private readonly ScriptDataPointContext m_ScriptDataPointContext;

        /// <summary>
        /// True if any configured data point requires the control PIN; fixed at construction.
        /// </summary>
        public bool HasControlInputRequiredDataPoints { get; }

        public ScriptDataPointContext ScriptDataPointContext { get { return m_ScriptDataPointContext;} }

        public SimpleValueDataPointCache([NotNull] IEnumerable<IManagedEndPointAccess> managedEndPoints,  [NotNull] IReadOnlyDictionary<string, DataPointInfo> dataPointInfos, IEnumerable<GlobalScriptFunctionData> globalScriptsData, Diagnosis.IDiagnosisAccess diagnosisAccess)
            :base(managedEndPoints, dataPointInfos, diagnosisAccess)
        {
            if (managedEndPoints == null)
                throw new ArgumentNullException(nameof(managedEndPoints));

            if (dataPointInfos == null)
                throw new ArgumentNullException(nameof(dataPointInfos));

            // This is passed before construction has finished; the parameter access constructor
            // only stores the reference.
            m_ScriptDataPointContext = new ScriptDataPointContext(new ScriptDataPointParameterAccess(this), globalScriptsData, diagnosisAccess);

            // Scripts are registered as a configured feature only when diagnosis is available and
            // at least one data point is a script.
            if (diagnosisAccess != null)
            {
                 bool hasScripts = dataPointInfos.Values.Any(a => a.IsScript);
                 if (hasScripts)
                     diagnosisAccess.SetFeatureConfigured(Diagnosis.ConfiguredFeatureTypes.Scripts);
            }

            HasControlInputRequiredDataPoints = dataPointInfos.Values.Any(a => a.DataPointData.IsControlPinRequired);
        }

        /// <summary>
        /// Base disposal runs first, then the script context is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_ScriptDataPointContext.Dispose();
        }
        
        /// <summary>
        /// Returns null once disposed or when the read throws (the exception is traced), so callers
        /// must handle null. ScriptDataPointParameterAccess turns that null into Failure entries. A
        /// null timeout uses the cache default.
        /// </summary>
        public StatusValue[] ReadValues(string[] dataPoints, DataPointAccessContext context, bool isAutomaticPollingDisabled, int? customTimeoutInMilliseconds)
        {
            if (IsDisposed)
                return null;

            StatusValue[] statusValues = null;
            try
            {
                statusValues = ReadValuesInternal(dataPoints, context, isAutomaticPollingDisabled, customTimeoutInMilliseconds ?? GetValueTimeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return statusValues;
        }

        /// <summary>
        /// Null names give an empty array, and a null context throws, which ReadValues catches. The
        /// result has one slot per name, and any entry whose online point or status is null becomes
        /// Disabled.
        /// </summary>
        private StatusValue[] ReadValuesInternal(string[] dataPoints, DataPointAccessContext context, bool forceReadWithoutPolling, int timeoutInMilliseconds)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (dataPoints == null)
                return new StatusValue[0];

            var onlineDataPoints = GetOnlineDataPoints(dataPoints.Select(a => new DataPointRequestInfo(a)).ToArray(), context, forceReadWithoutPolling, timeoutInMilliseconds).
                Cast<SimpleValueOnlineDataPoint>().ToArray();
            
            var OnlineDataPointStatusValues = onlineDataPoints.Select(a => a?.GetStatusValue()).ToArray();
            var values = new StatusValue[dataPoints.Length];
            for (int index = 0; index < OnlineDataPointStatusValues.Length; index++)
                values[index] = OnlineDataPointStatusValues[index] ?? new StatusValue() { AccessState = AccessState.Disabled };

            return values;
        }

        /// <summary>
        /// Blocks until the asynchronous write has completed, using the helper and no cancellation,
        /// then returns the finished task's result.
        /// </summary>
        public SetValuesResult WriteValues(string[] dataPointNames, [NotNull] string[] newValues, DataPointAccessContext context)
        {
            using (var awaitHelper = new AwaitWithoutSynchronizationContextHelper())
            {
                var task = WriteValuesAsync(dataPointNames, newValues, context, CancellationToken.None);
                awaitHelper.Await(task);
                return task.Result;
            }
        }

        public async Task<SetValuesResult> WriteValuesAsync(string[] dataPointNames, [NotNull] string[] newValues, DataPointAccessContext context, CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // If any name cannot be resolved, the whole write fails before any value is sent.
            var dataPointInfos = SimpleValueDataPointWriter.CreateDataPointSetInfos(DataPointInfos, dataPointNames, newValues)?.ToArray<DataPointSetInfo>();
            if (dataPointInfos is null || dataPointInfos.Any(a => a.DataPointInfo is null))
                return SetControlValuesResultHelper.CreateErrorResult("Datapoints not found");

            EndPointOperationResult setResult;
            var setTask = SimpleValueDataPointWriter.SetValuesAsync(dataPointInfos, context, m_ScriptDataPointContext, DiagnosisAccess, cancellationToken);

            try
            {
                // Exceptions while awaiting, including cancellation, become an error result
                // carrying the exception message.
                setResult = await setTask;
            }
            catch (Exception e)
            {
                return SetControlValuesResultHelper.CreateErrorResult(e.Message);
            }

            if (setResult.IsSucceeded)
                return SetControlValuesResultHelper.CreateSucceededResult();

            return SetControlValuesResultHelper.CreateErrorResult(setResult.ErrorMessage);
        }

        /// <summary>
        /// Returns false at the first unknown name or at a type not listed in dataPointTypes; an
        /// empty name list returns true.
        /// </summary>
        public bool IsDataPointAccessTypeAllowed(string[] dataPoints, IEnumerable<DataPointDataType> dataPointTypes)
        {
            if (dataPointTypes is null)
                throw new ArgumentNullException(nameof(dataPointTypes));

            // Herausfinden ob der Datentyp n zulssig ist.
            foreach (string dpName in dataPoints)
            {
                DataPointInfos.TryGetValue(dpName, out var dataPointInfo);
                if (dataPointInfo is null)
                    return false;

                if (!dataPointTypes.Contains(dataPointInfo.DataPointData.Type))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Liefert true, wenn fr mind. ein Control Request (dynamisch im Datenpunkt verankert) die Control PIN ist
        /// </summary>
        public bool IsControlPinRequired(IEnumerable<string> dataPoints)
        {
            // Unknown names are skipped rather than treated as failures; returns true at the first
            // known point that needs the PIN, and false for an empty list.
            foreach (var dpName in dataPoints)
            {
                DataPointInfos.TryGetValue(dpName, out var dataPointInfo);
                if (dataPointInfo is null)
                    continue;

                if (dataPointInfo.DataPointData.IsControlPinRequired)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds each online point from its configuration, the full data point table and the
        /// shared script context.
        /// </summary>
        protected override OnlineDataPoint<string> CreateOnlineDataPoint(DataPointRequestInfo requestInfo, DataPointInfo dataPointInfo, DataPointAccessContext context)
        {
            return SimpleValueOnlineDataPoint.Create(dataPointInfo, context, DataPointInfos, m_ScriptDataPointContext);
        }

        /// <summary>
        /// Casts to the simple-value type that the factory above creates, and reads all the points
        /// in one call with the given timeout.
        /// </summary>
        protected override void UpdateOnlineDataPointValuesDirect(IEnumerable<OnlineDataPoint<string>> onlineDataPoints, int timeoutInMilliseconds)
        {
            SimpleValueDataPointsReader.GetValues(onlineDataPoints.Cast<SimpleValueOnlineDataPoint>().ToArray(), timeoutInMilliseconds, nameof(SimpleValueDataPointCache));
        }
    }
}
