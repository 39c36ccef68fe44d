/*
 * Writes new values to datapoints that are either script datapoints or endpoint datapoints.
 * CreateDataPointSetInfos resolves names to DataPointInfo objects and pairs them with the values.
 * SetValuesAsync splits that list into consecutive runs of the same kind, sending script runs to
 * WriteScriptDataPointsAsync and endpoint runs to SetEndPointValues. SetEndPointValues splits
 * again by endpoint access, and holds a usage on each endpoint while it connects and writes.
 * Within an endpoint run, cancellation or an exception ends the run early; otherwise failures are
 * remembered, processing continues, and the last failure seen (or success) is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public static class SimpleValueDataPointWriter
    {
        #region Private Fields

        /// <summary>
        /// Wait limit passed to EnsureAdapterConnected before each endpoint group is written: 15000
        /// ms, that is 15 seconds.
        /// </summary>
        private const int m_ConnectTimeoutInMilliseconds = 15000;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Writes datapoint values
        /// </summary>
        public static async Task<EndPointOperationResult> SetValuesAsync([NotNull] IEnumerable<DataPointSetInfo> dataPointSetInfos, [NotNull] DataPointAccessContext dataPointContext, [NotNull] ScriptDataPointContext scriptDataPointContext, IDiagnosisAccess diagnosisAccess, CancellationToken cancellationToken)
        {
            if (dataPointSetInfos == null)
            {
                throw new ArgumentNullException(nameof(dataPointSetInfos));
            }
            if (dataPointContext == null)
            {
                throw new ArgumentNullException(nameof(dataPointContext));
            }
            if (scriptDataPointContext == null)
            {
                throw new ArgumentNullException(nameof(scriptDataPointContext));
            }

            // The whole write runs on the thread pool. If the token is already cancelled, the task
            // never starts and awaiting it throws; the catch below turns that into a failed
            // result.
            var task = Task.Run(async () =>   //Task refers to System.Threading.Tasks.Task
            {
                var setInfos = dataPointSetInfos as DataPointSetInfo[] ?? dataPointSetInfos.ToArray();
                // This check must come before grouping, because grouping reads IsScript and the
                // endpoint split reads ManagedEndPointAccess from every DataPointInfo.
                if (setInfos.Any(a => a.DataPointInfo == null))
                {
                    return EndPointOperationResultHelper.CreateErrorResult("No datapoints found");
                }

                var entireList = new List<List<DataPointSetInfo>>();
                var currentList = new List<DataPointSetInfo>();
                entireList.Add(currentList);
                // Only adjacent items are grouped, so input order is kept. Kinds [script, script,
                // endpoint, script] give three runs, and the two script runs are written
                // separately.
                foreach (var item in setInfos)
                {
                    if ((currentList.Count > 0) && (currentList[0].DataPointInfo.IsScript != item.DataPointInfo.IsScript))
                    {
                        currentList = new List<DataPointSetInfo>();
                        entireList.Add(currentList);
                    }
                    currentList.Add(item);
                }

                var finalResult = EndPointOperationResultHelper.CreateSucceededResult();
                // Runs are processed in order, and each is awaited before the next starts. A later
                // failure replaces an earlier one in finalResult.
                foreach (var infos in entireList)
                {
                    EndPointOperationResult result;
                    if ((infos.Count > 0) && infos[0].DataPointInfo.IsScript)
                    {
                        result = await WriteScriptDataPointsAsync(infos, dataPointContext, scriptDataPointContext, cancellationToken);
                    }
                    else
                    {
                        result = SetEndPointValues(infos, dataPointContext, diagnosisAccess, cancellationToken);
                    }
                    if (!result.IsSucceeded)
                    {
                        finalResult = result;
                    }
                }
                return finalResult;
            }, cancellationToken);

            try
            {
                return await task;
            }
            catch (Exception e)
            {
                // Any exception from the task, including cancellation, is traced and reported as a
                // failed result rather than rethrown.
                AppTracer.WriteLine(e);
                return new EndPointOperationResult { ErrorMessage = "Failed: " + e.Message, IsSucceeded = false };
            }
        }

        /// <summary>
        /// Handles one run of endpoint datapoints synchronously on the thread-pool task started by
        /// SetValuesAsync, writing one endpoint-access group after another.
        /// </summary>
        private static EndPointOperationResult SetEndPointValues(IEnumerable<DataPointSetInfo> dataPointValues, DataPointAccessContext context, IDiagnosisAccess diagnosisAccess, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // An empty sequence counts as success without touching any endpoint.
            if (!dataPointValues.AnyAllowNull())
            {
                return EndPointOperationResultHelper.CreateSucceededResult();
            }

            // split by managedendpointaccess - should be always the same
            var splittedList = new List<List<DataPointSetInfo>>();
            var currentList = new List<DataPointSetInfo>();
            splittedList.Add(currentList);
            // Consecutive items are grouped by endpoint access reference. Switching back to an
            // earlier endpoint starts a new group, which is written in its own WriteValues call.
            foreach (var item in dataPointValues)
            {
                if (currentList.Count > 0)
                {
                    if (currentList[0].DataPointInfo.ManagedEndPointAccess != item.DataPointInfo?.ManagedEndPointAccess)
                    {
                        currentList = new List<DataPointSetInfo>();
                        splittedList.Add(currentList);
                    }
                }
                currentList.Add(item);
            }
            var finalResult = EndPointOperationResultHelper.CreateSucceededResult();
            foreach (var infos in splittedList)
            {
                // A group whose endpoint access is null is recorded as failed and skipped; the
                // remaining groups are still written.
                var endPointAccess = infos[0].DataPointInfo.ManagedEndPointAccess;
                if (endPointAccess == null)
                {
                    finalResult = EndPointOperationResultHelper.CreateErrorResult("ManagedEndPointAccess missing");
                    continue;
                }

                // A fresh object per group identifies this usage, so ReleaseUsage in the finally
                // block removes exactly this registration.
                var usageToken = new Object();
                endPointAccess.AddUsage(usageToken);
                endPointAccess.EnsureAdapterConnected(m_ConnectTimeoutInMilliseconds);
                try
                {
                    // Cancellation is checked only here, after connecting. Returning ends all
                    // remaining groups, and the finally block still releases the usage.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return EndPointOperationResultHelper.CreateErrorResult("Timeout reached");
                    }
                    // A continue inside the try still runs the finally block, so the usage is
                    // released for unconnected endpoints too.
                    if (!endPointAccess.IsConnected())
                    {
                        finalResult = EndPointOperationResultHelper.CreateErrorResult("Endpoint not connected");
                        continue;
                    }

                    // Each info produces the endpoint's own datapoint object, paired with the raw
                    // string value.
                    var dataPointValuesForEndpoint = infos.Select(a => new NamedDataPointValue
                    {
                        DataPoint = a.DataPointInfo.CreateEndPointDataPoint(),
                        Value = a.Value
                    }).ToArray();

                    // Language and user come from the access context for the endpoint's context
                    // type. InitiatorUser always carries the fully qualified user of the request.
                    context.GetLanguageIdAndUserForEndPoint(endPointAccess.DataPointContextType, out var languageId, out var user);
                    var initiatorUser = context.FullyQualifiedUserName;
                    var writeRequest = new EndPointWriteValuesRequest
                    {
                        DataPointValues = dataPointValuesForEndpoint,
                        LanguageId = languageId,
                        User = user,
                        InitiatorUser = initiatorUser
                    };
                    var actualResult = endPointAccess.WriteValues(writeRequest);
                    // A failed write is remembered, but the next group is still written.
                    if (!actualResult.IsSucceeded)
                    {
                        finalResult = actualResult;
                    }
                }
                catch (Exception e2)
                {
                    // An exception stops the remaining groups and returns its message as the
                    // error.
                    AppTracer.WriteLine(e2);
                    return EndPointOperationResultHelper.CreateErrorResult(e2.Message);
                }
                finally
                {
                    endPointAccess.ReleaseUsage(usageToken);
                }
            }
            return finalResult;
        }

        /// <summary>
        /// Turns parallel name and value arrays into set infos by looking each name up in
        /// dataPointInfos. When AnyAllowNull reports no elements for both arrays, an empty sequence
        /// is returned. A single null array, a length mismatch or an unknown name returns null; the
        /// last two also write a trace line. Example: names [a, x], where x is not in the
        /// dictionary, give null rather than a partial list.
        /// </summary>
        public static IEnumerable<DataPointSetInfo> CreateDataPointSetInfos([NotNull] IReadOnlyDictionary<string, DataPointInfo> dataPointInfos, string[] dataPointNames, string[] newValues)
        {
            if (dataPointInfos == null)
            {
                throw new ArgumentNullException(nameof(dataPointInfos));
            }
            if (!dataPointNames.AnyAllowNull() && !newValues.AnyAllowNull())
            {
                return Array.Empty<DataPointSetInfo>();
            }
            if (dataPointNames == null || newValues == null)
            {
                return null;
            }
            if (dataPointNames.Length != newValues.Length)
            {
                AppTracer.WriteLine("Number of newValues not correct");
                return null;
            }
            var list = new List<DataPointSetInfo>();
            for (var i = 0; i < newValues.Length; i++)
            {
                var name = dataPointNames[i];
                var value = newValues[i];
                if (!dataPointInfos.TryGetValue(name, out var dataPointInfo))
                {
                    AppTracer.WriteLine($"DataPoint {name} not found");
                    return null;
                }
                list.Add(new DataPointSetInfo(dataPointInfo, value));
            }

            return list;
        }

        /// <summary>
        /// Writes script datapoints one at a time in input order, awaiting each write. Each script
        /// datapoint is fetched from the context by its unique name, with AdditionalInfo cast to
        /// ScriptDataPointInfo. A failed write does not stop the loop, and the last failure's
        /// message becomes the result.
        /// </summary>
        private static async Task<EndPointOperationResult> WriteScriptDataPointsAsync(IEnumerable<DataPointSetInfo> dataPointSetInfos, DataPointAccessContext dataPointContext, ScriptDataPointContext scriptDataPointContext, CancellationToken cancellationToken)
        {
            var result = EndPointOperationResultHelper.CreateSucceededResult();
            foreach (var item in dataPointSetInfos)
            {
                var dataPoint = scriptDataPointContext.GetScriptDataPoint(item.DataPointInfo.UniqueDataPointName, (ScriptDataPointInfo)item.DataPointInfo.DataPointData.AdditionalInfo);
                var r = await dataPoint.SetValueAsync(item.Value, dataPointContext, cancellationToken);
                if (r.ResultType != SetControlValuesResult.Success)
                {
                    result = EndPointOperationResultHelper.CreateErrorResult(r.ErrorMessage);
                }
            }
            return result;
        }

        #endregion Public Methods
    }
}
