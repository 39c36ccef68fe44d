/*
 * Reads current values for online data points and stores each outcome in the points themselves
 * instead of returning it. GetValuesAsync expands points into the points they need, groups them
 * per endpoint and starts one read task per endpoint, waiting for all of them under one overall
 * timeout. Each endpoint task registers a usage on the endpoint access, marks its points as
 * reading and makes sure the adapter is connected. Then, by connection state, it marks points
 * Pending or NotAvailable or reads them context by context. ReadValuesOptimized requests a
 * repeated point name once and spreads the results back to every position.
 */
namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using BrideVik.ApplicationServer.Interfaces;
    using BrideVik.ApplicationServer.Standard.Annotations;
    using BrideVik.EndPointAccessAdapter.Interfaces;
    
    internal static class GenericDataPointsReader
    {
        #region Public Static Methods

        /// <summary>
        /// Returns no result: every outcome is stored on the points through SetDataPointValue or
        /// SetGenericDataPointValue. A null array returns at once. The overall timeout only ends
        /// the wait; it is not handed to the endpoint tasks, which keep their own per-endpoint
        /// timeouts.
        /// </summary>
        public static async Task GetValuesAsync<T>
        (
            T[] onlineDataPoints,
            int overallTimeoutInMilliseconds,
            string originName = null) where T : IOnlineDataPoint
        {
            if (onlineDataPoints == null) { return; }

            var allDataPoints = new List<T>();

            var dataPointsArray =
                onlineDataPoints ?? onlineDataPoints.ToArray();

            // A SimpleValueOnlineDataPoint is replaced by the points returned from
            // GetRequiredDataPointsForReadingRecursive, and Cast<T> throws InvalidCastException if
            // any of them is not a T. This loop runs before the try block, so such an exception
            // reaches the caller instead of being traced.
            foreach (var onlineDataPoint in dataPointsArray)
            {
                var dataPointWithDependencies =
                    onlineDataPoint as SimpleValueOnlineDataPoint;

                if (dataPointWithDependencies != null)
                {
                    allDataPoints.AddRange
                    (
                        dataPointWithDependencies
                            .GetRequiredDataPointsForReadingRecursive()
                            .Cast<T>());
                }
                else
                {
                    allDataPoints.Add(onlineDataPoint);
                }
            }

            try
            {
                // Grouping yields one collection per endpoint access, each split further into
                // context groups that GetValues reads one by one.
                var groupedDataPoints = DataPointsGrouper.GetGroupedDataPoints
                (
                    allDataPoints);
                
                var tasks = new List<Task>();

                foreach (var endPointDataPoints in groupedDataPoints)
                {
                    var task = GetValuesAsync(
                        endPointDataPoints, originName);
                    
                    tasks.Add(task);
                }

                // The overall timer starts only after every endpoint task has been started, so the
                // time spent starting tasks is not counted against overallTimeoutInMilliseconds.
                using (var cancellationTokenSource = new CancellationTokenSource(
                    overallTimeoutInMilliseconds))
                {
                    var cancellableTask = Task.WhenAll(tasks).WithCancellation(
                        cancellationTokenSource.Token,
                        suppressOperationCanceledException: true);

                    // Both cancellation exceptions are swallowed, so an expired overall timeout
                    // simply ends the method. Points of endpoints that are still running can keep
                    // changing after this method has returned.
                    try
                    {
                        await cancellableTask.ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
            catch (Exception error)
            {
                // This fallback marks only the caller's original non-null points, not the
                // dependency points added during expansion, as CommunicationError with the
                // exception message.
                AppTracer.WriteLine(error);

                var errorDataPoints = dataPointsArray
                    .Where(a => a != null);

                foreach (var errorDataPoint in errorDataPoints)
                {
                    errorDataPoint.SetDataPointValue(
                        AccessState.CommunicationError, error.Message);
                }
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Reads all points of one endpoint inside a Task.Run and waits for it with a timeout taken
        /// from the endpoint access. When the wait times out, every point of the endpoint is set to
        /// CommunicationError while the task itself keeps running. GetValues checks the same token
        /// after each context read and stops before writing further values.
        /// </summary>
        private static async Task GetValuesAsync<T>
        (
            DataPointsGrouper.EndPointDataPointCollection<T>
                endPointDataPoints,
            string originName = null)
            where T : IOnlineDataPoint
        {
            var endPointTimeoutInMilliseconds =
                endPointDataPoints.ManagedEndPointAccess.TimeoutInMilliseconds;
            
            var initialConnectionState = endPointDataPoints
                .ManagedEndPointAccess
                .GetConnectionState();

            var nTimeoutInMilliseconds = endPointTimeoutInMilliseconds;
            
            // Example: an endpoint timeout of 5000 ms becomes a 10000 ms wait when the state is
            // None, while EnsureAdapterConnected below still receives the undoubled 5000 ms.
            if (initialConnectionState == EndPointConnectionState.None)
            {
                // EndpointAccess is initially used, e.g. after restart or device modification has occurred. Technically there is no timeout because
                // the adapter needs to be started additionally, which also reads the current state of connection.
                nTimeoutInMilliseconds = nTimeoutInMilliseconds * 2;
            }
            
            using (var cancellationTokenSource =
                new CancellationTokenSource(nTimeoutInMilliseconds))
            {
                var cancellationToken = cancellationTokenSource.Token;

                var task = Task.Run(() =>
                {
                    // A fresh object gives this run a unique usage key, so the ReleaseUsage call
                    // in finally removes exactly the usage added here.
                    var usageId = new object();

                    endPointDataPoints.ManagedEndPointAccess.AddUsage(usageId);

                    try
                    {
                        // This is based on the state captured before the task started. When
                        // connecting has not finished, each point is set to Pending right after
                        // StartReading, so the points show Pending while the adapter connects.
                        var isInitialConnecting =
                            initialConnectionState ==
                            EndPointConnectionState.InitialConnecting ||
                            initialConnectionState == EndPointConnectionState.None;
                        
                        foreach (var contextDataPoints in endPointDataPoints
                            .ContextDataPoints)
                        {
                            foreach (var contextDataPoint in
                                contextDataPoints.DataPoints)
                            {
                                contextDataPoint.StartReading();

                                if (isInitialConnecting == false) { continue; }

                                contextDataPoint.SetDataPointValue(AccessState.Pending);
                            }
                        }
                        
                        // This ensures that connnection times out, if during first request/enqueue. For more details see
                        // DataAccessAdapter.ReadValuesWithResultAsync().
                        endPointDataPoints.ManagedEndPointAccess.EnsureAdapterConnected(endPointTimeoutInMilliseconds);

                        // The state is read again after EnsureAdapterConnected, because connecting
                        // can have finished or failed in between.
                        var connectionState =
                            endPointDataPoints.ManagedEndPointAccess
                                .GetConnectionState();

                        // If requests timed out (and cancellation occurred), check the endpoint state first.
                        // If a broken connection then occurred, we do not send further requests to reduce the risk of additional timeouts.
                        if (connectionState ==
                            EndPointConnectionState.InitialConnecting)
                        {
                            SetAccessState(
                                endPointDataPoints,
                                AccessState.Pending);
                        }
                        else if (connectionState !=
                                 EndPointConnectionState.ConnectionEstablished)
                        {
                            SetAccessState(
                                endPointDataPoints,
                                AccessState.NotAvailable);
                        }
                        else
                        {
                            foreach (var contextDataPoints in endPointDataPoints
                                .ContextDataPoints)
                            {
                                foreach (var contextDataPoint in
                                    contextDataPoints.DataPoints)
                                {
                                    // Points already Busy or Pending are left as they are. Any
                                    // other state, such as an earlier value or error, is set to
                                    // Pending until GetValues writes the new result.
                                    switch (contextDataPoint.GetAccessState())
                                    {
                                        case AccessState.Busy:
                                        {
                                            break;
                                        }
                                        case AccessState.Pending:
                                        {
                                            break;
                                        }
                                        default:
                                        {
                                            contextDataPoint.SetDataPointValue(
                                                AccessState.Pending);
                                            break;
                                        }
                                    }
                                }
                            }

                            GetValues(
                                endPointDataPoints,
                                cancellationToken);
                        }
                    }
                    catch (Exception error)
                    {
                        // Any exception from the steps above, including the rethrow in GetValues,
                        // marks every point of this endpoint NotAvailable with the exception
                        // message.
                        AppTracer.WriteLine(error);

                        SetAccessState(
                            endPointDataPoints,
                            AccessState.NotAvailable,
                            error.Message);
                    }
                    finally
                    {
                        // This runs on every path of the task, including after the outer wait has
                        // timed out. In that case the usage release and EndReading happen after
                        // the points were already set to CommunicationError.
                        endPointDataPoints.ManagedEndPointAccess.ReleaseUsage(
                            usageId);

                        foreach (var contextDataPoints in
                            endPointDataPoints.ContextDataPoints)
                        {
                            foreach (var contextDataPoint in
                                contextDataPoints.DataPoints)
                            {
                                contextDataPoint.EndReading();
                            }
                        }
                    }
                });

                try
                {
                    // The suppress flag is false here, and a cancellation raised by the wait is
                    // caught below and turned into CommunicationError for all points of the
                    // endpoint.
                    await task.WithCancellation(cancellationTokenSource.Token, 
                        suppressOperationCanceledException: false).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    SetAccessState(
                        endPointDataPoints,
                        AccessState.CommunicationError);
                }

                // Checked after either outcome: an endpoint still in InitialConnecting ends with
                // Pending, which overrides a CommunicationError set by a timeout above.
                if (endPointDataPoints.ManagedEndPointAccess.GetConnectionState() ==
                    EndPointConnectionState.InitialConnecting)
                {
                    SetAccessState(endPointDataPoints, AccessState.Pending);
                }
            }
        }

        /// <summary>
        /// Called from the per-endpoint task. It reads each context group of one endpoint
        /// synchronously, with cancellationToken coming from that task's timeout.
        /// </summary>
        private static void GetValues<T>
        (
            [NotNull] DataPointsGrouper.EndPointDataPointCollection<T>
                endPointDataPoints,
            CancellationToken cancellationToken)
            where T : IOnlineDataPoint
        {
            if (endPointDataPoints == null)
            {
                throw new ArgumentNullException("endPointDataPoints");
            }

            var managedEndPointAccess = endPointDataPoints
                .ManagedEndPointAccess;

            foreach (var contextDataPoints in endPointDataPoints
                .ContextDataPoints)
            {
                var dataPoints = contextDataPoints.DataPoints.ToArray();
                
                var contextId = contextDataPoints.Context.ContextId;

                if (dataPoints.Length == 0) { continue; }

                string userLanguageId;
                string userName;

                // The context id yields the user language and user name that are sent with the
                // read request.
                DataPointEndPointContext.GetLanguageAndUserFromContextId(
                    contextId,
                    out userLanguageId,
                    out userName);

                GenericDataPointValue[] values;

                try
                {
                    // Checked per context, so if the endpoint falls back to InitialConnecting
                    // during the loop, the remaining contexts are marked Pending instead of being
                    // read.
                    if (managedEndPointAccess.GetConnectionState() ==
                        EndPointConnectionState.InitialConnecting)
                    {
                        SetAccessState(
                            contextDataPoints.DataPoints,
                            contextId,
                            managedEndPointAccess,
                            AccessState.Pending);

                        continue;
                    }

                    // When the endpoint is not connected, values stays null and the context ends
                    // as NotAvailable in the else branch below.
                    values = managedEndPointAccess.IsConnected()
                        ? ReadValuesOptimized(
                            managedEndPointAccess,
                            userLanguageId,
                            userName,
                            dataPoints)
                        : null;
                }
                catch (Exception error)
                {
                    // Traced here and rethrown. The per-endpoint task catches it and marks the
                    // whole endpoint NotAvailable, so later contexts are not read.
                    AppTracer.WriteLine(error);
                    throw;
                }

                // Checked after the read and before any value is written, so a read that finishes
                // after the timeout does not overwrite the CommunicationError set by the waiting
                // code.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Stop reading values if operation has been canceled.
                    return;
                }

                // Values match points by position. Error results from ReadValuesOptimized hold one
                // entry per distinct point, so when duplicates were folded the count differs and
                // the whole context takes the else branch. Without duplicates, each null value
                // ends as NotAvailable in the loop.
                if (values != null && values.Length == dataPoints.Length)
                {
                    var index = 0;
                    
                    foreach (var dataPoint in dataPoints)
                    {
                        var genericValue = values[index];

                        var value = genericValue?.Value;

                        var bulkReadResult = genericValue?.BulkReadResult;

                        // A connecting entry gives Pending and a missing value gives NotAvailable.
                        // Only a real value is stored, together with the result of the batch read.
                        if (values[index]?.IsConnecting == true)
                        {
                            dataPoint.SetDataPointValue(AccessState.Pending);
                        }
                        else if (value == null)
                        {
                            dataPoint.SetDataPointValue(
                                AccessState.NotAvailable);
                        }
                        else
                        {
                            dataPoint.SetGenericDataPointValue(value, bulkReadResult);
                        }

                        index++;
                    }
                }
                else
                {
                    SetAccessState(
                        contextDataPoints.DataPoints,
                        contextId,
                        managedEndPointAccess,
                        AccessState.NotAvailable);
                }
            }
        }

        /// <summary>
        /// Formats a short diagnostic text for a simple value result or a data table result, and
        /// returns "---" for anything else. The inner braces only keep the two valueResult
        /// variables apart.
        /// </summary>
        private static object GetValueDetails(object value)
        {
            {
                var valueResult = value as DataPointValueResult;

                if (valueResult != null)
                {
                    return string.Format(
                        "AccessState={0}; Value={1}",
                        valueResult.AccessState,
                        valueResult.Value);
                }
            }

            {
                var valueResult = value as EndPointDataTableValueResult;

                if (valueResult != null)
                {
                    return string.Format(
                        "AccessState={0}; Row Count={1}; ModificationType={2}; ModificationId={3}",
                        valueResult.AccessState,
                        valueResult.DataTable?.Rows?.Length,
                        valueResult.ModificationType,
                        valueResult.ModificationId);
                }
            }

            return "---";
        }

        /// <summary>
        /// Sets one state, with an optional message, on every point of every context of the
        /// endpoint.
        /// </summary>
        private static void SetAccessState<T>
        (
            DataPointsGrouper.EndPointDataPointCollection<T>
                endPointDataPoints,
            AccessState accessState,
            string errorMessage = null) where T : IOnlineDataPoint
        {
            foreach (var contextDataPoints in endPointDataPoints.ContextDataPoints)
            {
                foreach (var dataPoint in contextDataPoints.DataPoints)
                {
                    dataPoint.SetDataPointValue(
                        accessState,
                        errorMessage);
                }
            }
        }

        /// <summary>
        /// Sets one state, with no message, on each point of a single context group.
        /// </summary>
        private static void SetAccessState<T>
        (
            IEnumerable<T> dataPoints,
            string contextId,
            IManagedEndPointAccess managedEndPointAccess,
            AccessState accessState) where T : IOnlineDataPoint
        {
            foreach (var dataPoint in dataPoints)
            {
                dataPoint.SetDataPointValue(
                    accessState,
                    null);
            }
        }

        /// <summary>
        /// On success this returns one GenericDataPointValue per entry of dataPoints, but the error
        /// paths below return one per distinct point. Points without request parameters that share
        /// a DataPointName are requested once, while points with request parameters are always
        /// requested separately. Example: [A, B, A with parameters, A] gives usedDataPoints [A, B,
        /// A with parameters] and dataPointIndexes [0, 1, 2, 0], so a three-value result expands to
        /// v0, v1, v2, v0.
        /// </summary>
        private static GenericDataPointValue[] ReadValuesOptimized<T>(
            IManagedEndPointAccess managedEndPointAccess,
            string languageId,
            string user,
            T[] dataPoints)
            where T : IOnlineDataPoint
        {
            // An empty array returns null. GetValues never reaches this case because it skips
            // empty contexts first.
            if (dataPoints.Length == 0) { return null; }
            
            if (managedEndPointAccess.GetConnectionState() ==
                EndPointConnectionState.InitialConnecting)
            {
                // While the endpoint connects, no request is sent. Every point gets an
                // IsConnecting entry with a succeeded result, which GetValues turns into Pending.
                return dataPoints
                    .Select(a => new GenericDataPointValue(
                        isConnecting: true,
                        value: null,
                        bulkReadResult: EndPointOperationResultHelper.CreateSucceededResult())).
                    ToArray();
            }

            var usedDataPoints = new List<T>(dataPoints.Length);

            var dataPointToDataPointInfo =
                new Dictionary<string, int>(dataPoints.Length);

            var dataPointIndexes =
                new List<int>(dataPoints.Length);

            foreach (var dataPoint in dataPoints)
            {
                var onlineDataPoint = (IOnlineDataPoint) dataPoint;

                if (onlineDataPoint.HasRequestParameters)
                {
                    // We cannot optimize such values.
                    usedDataPoints.Add(dataPoint);

                    dataPointIndexes.Add(
                        usedDataPoints.Count - 1);

                    continue;
                }

                int info;

                if (
                    !dataPointToDataPointInfo.TryGetValue(
                        onlineDataPoint.DataPointName,
                        out info))
                {
                    usedDataPoints.Add(dataPoint);

                    info = usedDataPoints.Count - 1;

                    dataPointToDataPointInfo.Add(
                        onlineDataPoint.DataPointName,
                        info);
                }

                dataPointIndexes.Add(info);
            }

            GenericEndPointReadValuesResult dataPointResults;

            // The read method is chosen from the first point only, so all points of one call are
            // expected to share its type; Cast throws InvalidCastException otherwise. Any other
            // point type throws NotSupportedException, which ends as NotAvailable for the whole
            // endpoint.
            var dataPointType = dataPoints.First();

            if (dataPointType is OnlineDataPoint<string>)
            {
                dataPointResults = GetSimpleValues(
                managedEndPointAccess,
                languageId,
                user,
                usedDataPoints.Cast<SimpleValueOnlineDataPoint>());
            }
            else if(dataPointType is OnlineDataPoint<DataTableOnlineDataPointValue>)
            {
                dataPointResults = GetDataTableValues(
                managedEndPointAccess,
                languageId,
                user,
                usedDataPoints.Cast<DataTableValueOnlineDataPoint>());
            }
            else
            {
                throw new NotSupportedException();
            }

            if (dataPointResults?.Values == null)
            {
                // The endpoint's own result is kept when it exists, so its error text reaches
                // every point. Only a missing result falls back to a generic read error.
                var readErrorResult = dataPointResults?.Result ??
                                      EndPointOperationResultHelper.CreateErrorResult("Read error");
                
                return usedDataPoints.Select(a => new GenericDataPointValue
                    (isConnecting: false,
                        value: null, bulkReadResult: readErrorResult))
                    .ToArray();
            }

            if (usedDataPoints.Count != dataPointResults.Values.Length)
            {
                // Example: three distinct points but two returned values gives "Wrong number of
                // received values: DataPointsCount=3, ValuesCount=2".
                var message = string.Format(
                    "Wrong number of received values: DataPointsCount={0}, ValuesCount={1}",
                    usedDataPoints.Count,
                    dataPointResults.Values.Length);

                var readErrorResult = EndPointOperationResultHelper.CreateErrorResult(message);
                
                return usedDataPoints.Select(a => new GenericDataPointValue
                    (isConnecting: false,
                        value: null, bulkReadResult: readErrorResult))
                    .ToArray();
            }

            // Expands the results back to the caller's order using dataPointIndexes; every entry
            // shares the same batch result.
            var values = new object[dataPoints.Length];

            for (var i = 0; i < values.Length; i++)
            {
                var dataPointIndex = dataPointIndexes[i];
                
                values[i] = dataPointResults.Values[dataPointIndex];
            }

            return values.Select(a => new GenericDataPointValue
                (isConnecting: false,
                    value: a, bulkReadResult: dataPointResults.Result)).ToArray();
        }

        /// <summary>
        /// Converts each point with CreateEndPointDataTableDataPoint and reads all tables in one
        /// request. The cast throws InvalidCastException when the access does not implement
        /// IDataTableEndPointAccess, and a null result becomes an error result.
        /// </summary>
        private static GenericEndPointReadValuesResult GetDataTableValues
        (
            IManagedEndPointAccess managedEndPointAccess,
            string languageId,
            string user,
            IEnumerable<DataTableValueOnlineDataPoint> dataPoints)
        {
            var endPointDataPoints = dataPoints
                .Select(a => a.CreateEndPointDataTableDataPoint())
                .ToArray();

            var result = ((IDataTableEndPointAccess)managedEndPointAccess)
                .ReadDataTables(
                    new EndPointReadDataTablesRequest
                    {
                        DataPoints = endPointDataPoints,
                        LanguageId = languageId,
                        User = user
                    });

            if (result == null)
            {
                return GenericEndPointReadValuesResult.CreateErrorResult("Error while reading simple values");
            }

            return GenericEndPointReadValuesResult
                .FromEndPointReadDataTablesResult(result);
        }

        /// <summary>
        /// Sends the EndPointDataPoint of each simple value point in one ReadValues request. The
        /// access must implement IEndPointAccess, and a null result becomes an error result.
        /// </summary>
        private static GenericEndPointReadValuesResult GetSimpleValues
        (
            IManagedEndPointAccess managedEndPointAccess,
            string languageId,
            string user,
            IEnumerable<OnlineDataPoint<string>> dataPoints)
        {
            var endPointDataPoints = dataPoints.Cast<SimpleValueOnlineDataPoint>()
                .Select(a => a.EndPointDataPoint)
                .ToArray();
            
            var result = ((IEndPointAccess) managedEndPointAccess).ReadValues(
                    new EndPointReadValuesRequest
                    {
                        DataPoints = endPointDataPoints.ToArray(),
                        LanguageId = languageId,
                        User = user
                    });

            if (result == null)
            {
                return GenericEndPointReadValuesResult.CreateErrorResult("Error while reading simple values");
            }
            
            return GenericEndPointReadValuesResult
                .FromEndPointOperationResult(result);
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled only when DEBUG is
        /// defined. The caller attributes fill in the calling member, file and line.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DetailedWriteLine(
            string text,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
        }

        #endregion
    }

    /// <summary>
    /// Immutable outcome for one point from ReadValuesOptimized. IsConnecting marks an endpoint
    /// that is still connecting, Value is null when no value was read, and BulkReadResult is the
    /// result of the whole batch read, shared by all points of that read.
    /// </summary>
    public sealed class GenericDataPointValue
    {
        #region Public Properties
        public EndPointOperationResult BulkReadResult
        {
            get; 
        }

        public bool IsConnecting { get; }

        public object Value { get; }
        
        #endregion

        #region Constructors

        public GenericDataPointValue(
            bool isConnecting, 
            object value, 
            EndPointOperationResult bulkReadResult)
        {
            IsConnecting = isConnecting;
            Value = value;
            BulkReadResult = bulkReadResult;
        }

        #endregion
    }
}
