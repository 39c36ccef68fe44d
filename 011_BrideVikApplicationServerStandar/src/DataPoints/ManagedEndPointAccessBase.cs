/*
 * Wraps one endpoint adapter. The adapter is created on first use, and reads, data table reads and
 * writes are forwarded to it, with the timing and errors of each call recorded in the diagnosis
 * tree. A list of usage objects controls the connection lifetime. The first usage starts a connect
 * through the connection manager, and releasing the last usage schedules a disconnect 7000 ms
 * later, which a new usage cancels. Usage and connection state are guarded by the instance lock,
 * while adapter creation and reset use a separate lock. ResetAsync rebuilds the connection manager
 * on a worker thread, and the adapter is created again on its next access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
  /// <summary>
  /// Derived classes supply the adapter factory and the identification and context types. The
  /// instance also acts as the context handed to its own connection manager.
  /// </summary>
  public abstract class ManagedEndPointAccessBase : IManagedEndPointAccess, IManagedEndPointAccessContext
  {
    /// <summary>
    /// Minimum time in milliseconds after the last connect call before EnsureAdapterConnected may
    /// start a retry.
    /// </summary>
    private const int m_RetryConnectInterval = 7000;
    /// <summary>
    /// Grace period after the last usage is released. An AddUsage call within it cancels the
    /// pending disconnect.
    /// </summary>
    private const int m_DisconnectDelayInMilliseconds = 7000;

    /// <summary>
    /// Holds distinct usage objects, compared with Contains. One or more entries means the endpoint
    /// should connect, and zero means it should disconnect. Access it only under lock(this).
    /// </summary>
    private readonly List<object> m_Usages;
    private readonly IEndPointDataStorage m_EndPointAccessStorage;

    /// <summary>
    /// Keeps adapter creation in GetEndPointAccessAdapter and the rebuild in ResetOverride from
    /// running at the same time. It is separate from the instance lock.
    /// </summary>
    private readonly object m_AdapterCreationLock = new object();

    /// <summary>
    /// Marked volatile because ResetOverride replaces it while other methods read it without
    /// holding the adapter lock.
    /// </summary>
    private volatile EndPointConnectionManager m_EndPointConnectionManager;

    /// <summary>
    /// Set at construction and after each connect call that does not throw. As a result, the first
    /// retry cannot happen earlier than 7000 ms after creation.
    /// </summary>
    private long m_LastConnectTickCount;

    /// <summary>
    /// Completing this source ends a pending delayed disconnect early. It is null when no
    /// disconnect is pending.
    /// </summary>
    private volatile TaskCompletionSource<bool> m_CancelDelayedDisconnectTask;

    /// <summary>
    /// May be null if no endpoint adapter exists. 
    /// </summary>
    private IEndPointAccessAdapter m_InternalEndPointAccessAdapter;

    /// <summary>
    /// Set after the first creation attempt even if the factory threw, so a failing factory is not
    /// called again until ResetOverride clears this flag.
    /// </summary>
    private bool m_IsEndPointAccessAdapterInitialized;

    /// <summary>
    /// This flag is used by <see cref="EnsureAdapterConnected(int)"/> to wait until the first connection process ends.
    /// </summary>
    private volatile bool m_WaitForConnected;

    private volatile bool m_IsDisposed;
    private readonly bool m_IsAdapterRequired;
    private readonly bool m_HasAdapter;
    private volatile bool m_IsResetAsyncPending;

    public abstract DataPointIdentificationType DataPointIdentificationType { get; }
    public abstract DataPointContextType DataPointContextType { get; }
    protected abstract IEndPointAccessAdapter CreateAndInitializEndPointAccessAdapter();
    public EndPointAdapterData EndPointAdapterData { get; }

    public bool IsDisposed
    {
      get { return m_IsDisposed; }
    }

    public IDiagnosisAccess DiagnosisAccess { get; }

    protected ManagedEndPointAccessBase(EndPointAdapterData endPointAdapterData, [NotNull] IEndPointDataStorage endPointAccessStorage, IDiagnosisAccess diagnosisAccess, bool isSimulatorAdapter = false)
    {
      if(endPointAdapterData == null)
        throw new ArgumentNullException(nameof(endPointAdapterData));

      EndPointAdapterData = endPointAdapterData;
      m_EndPointAccessStorage = endPointAccessStorage ?? throw new ArgumentNullException(nameof(endPointAccessStorage));
      DiagnosisAccess = diagnosisAccess;

      // Adapter and local data point endpoints require an adapter. An adapter exists if a package
      // description is given, for simulators, or for local data points.
      m_IsAdapterRequired = endPointAdapterData.EndPointType == EndPointType.Adapter || endPointAdapterData.EndPointType == EndPointType.LocalDataPoints;
      // Example: an Adapter endpoint with no package description and isSimulatorAdapter false
      // gives required true but has-adapter false. Both flags are passed to the connection
      // manager.
      m_HasAdapter = (EndPointAdapterData?.PackageDescription != null) || isSimulatorAdapter || endPointAdapterData.EndPointType == EndPointType.LocalDataPoints;

      m_EndPointConnectionManager = new EndPointConnectionManager(this, m_HasAdapter, m_IsAdapterRequired);

      m_Usages = new List<object>();

      m_LastConnectTickCount = SharedUtilities.GetTickCount64();
      // Starts true so the first EnsureAdapterConnected call waits for the initial connection
      // attempt.
      m_WaitForConnected = true;
    }


    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flags are set first so that paths which check m_IsDisposed stop, and any
    /// EnsureAdapterConnected poll loop ends. The manager is then told to disconnect and is
    /// disposed.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
      lock(this)
      {
        m_IsDisposed = true;
        m_WaitForConnected = false;

        // Explicit call TryDisconnectAsync without calling ManageConnection afterwards.
        m_EndPointConnectionManager.TryDisconnectAsync();
        m_EndPointConnectionManager.Dispose();
      }
    }

    public bool IsConnected()
    {
      // Reads the manager's ShouldBeConnected flag without locking. GetConnectionState is the
      // locked query of the manager's state.
      return m_EndPointConnectionManager.ShouldBeConnected;
    }

    public EndPointConnectionState GetConnectionState()
    {
      lock(this)
      {
        return m_EndPointConnectionManager.GetEndPointConnectionState();
      }
    }

    public EndPointReadValuesResult ReadValues([NotNull] EndPointReadValuesRequest request)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));
      // A null or empty data point list returns a succeeded result with zero values before the try
      // block runs, so no adapter is created and no diagnosis is recorded.
      if(!SharedUtilities.AnyAllowNull(request.DataPoints))
        return new EndPointReadValuesResult() {Result = CreateSucceededResult(), Values = new DataPointValueResult[0]};

      DiagnosisStopWatch w = new DiagnosisStopWatch();
      EndPointReadValuesResult result = null;
      try
      {
        // The first call through here creates and caches the adapter.
        IEndPointAccess access = GetEndPointAccessAdapter();

        if(access == null || request?.DataPoints == null || m_IsDisposed)
          result = new EndPointReadValuesResult() {Result = CreateErrorResult("Endpoint access not available")};
        else
          result = access.ReadValues(request);

        return result;
      }
      catch(Exception ex)
      {
        result = new EndPointReadValuesResult() {Result = CreateErrorResult(ex.Message)};
        return result;
      }
      finally
      {
        // Runs on every path out of the try block. Null entries in Values count as Error. A
        // succeeded result whose value count differs from the request is logged as a count
        // mismatch.
        SetReadValuesDiagnosisData(request.DataPoints?.Select(a => a.DataPointAddress).ToArray(),
          result?.Result,
          result?.Values?.Select(a => a?.AccessState ?? DataPointAccessState.Error).ToArray(),
          DiagnosisAccess,
          w,
          EndPointAdapterData?.Name);
      }
    }

    public EndPointReadDataTablesResult ReadDataTables([NotNull] EndPointReadDataTablesRequest request)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));

      DiagnosisStopWatch diagnosisStopWatch = new DiagnosisStopWatch();
      EndPointReadDataTablesResult result = null;
      try
      {
        if(GetEndPointAccessAdapter() == null || m_IsDisposed)
        {
          result = new EndPointReadDataTablesResult() {Result = CreateErrorResult("Endpoint access not available")};
        }
        else
        {
          // GetEndPointAccessAdapter returns the cached adapter, so this second call does not
          // create a new one.
          IDataTableEndPointAccess dataTableAccess = GetEndPointAccessAdapter().GetServiceOfObjectOrNull<IDataTableEndPointAccess>();

          if(dataTableAccess == null)
          {
            // When the adapter lacks table support, one Error entry is built per requested data
            // point. Because the result is marked failed, the diagnosis records "Error while
            // reading".
            EndPointDataTableValueResult[] values = new EndPointDataTableValueResult[request.DataPoints.Length].Select(a => new EndPointDataTableValueResult
            {
              AccessState = DataPointAccessState.Error
            }).ToArray();

            result = new EndPointReadDataTablesResult()
            {
              Result = new EndPointOperationResult {ErrorMessage = "Error while reading", IsSucceeded = false},
              Values = values
            };
          }
          else
          {
            result = dataTableAccess.ReadDataTables(request);
          }
        }
        return result;
      }
      catch(Exception ex)
      {
        result = new EndPointReadDataTablesResult() {Result = CreateErrorResult(ex.Message)};
        return result;
      }
      finally
      {
        // Table reads are recorded under the same read-time and read-error properties as value
        // reads.
        SetReadValuesDiagnosisData(request.DataPoints?.Select(a => a.DataPointAddress).ToArray(),
          result?.Result,
          result?.Values?.Select(a => a?.AccessState ?? DataPointAccessState.Error).ToArray(),
          DiagnosisAccess,
          diagnosisStopWatch,
          EndPointAdapterData?.Name);
      }
    }

    public EndPointOperationResult WriteValues([NotNull] EndPointWriteValuesRequest request)
    {
      if(request == null)
        throw new ArgumentNullException(nameof(request));

      DiagnosisStopWatch w = new DiagnosisStopWatch();
      EndPointOperationResult result = null;
      try
      {
        IEndPointAccess access = GetEndPointAccessAdapter();

        if(access == null || m_IsDisposed)
          result = CreateErrorResult("Endpoint access not available");
        else
          result = access.WriteValues(request);


        return result;
      }
      catch(Exception ex)
      {
        result = CreateErrorResult(ex.Message);
        return result;
      }
      finally
      {
        // Records write timing on success, or the last write error on failure, including for
        // exceptions caught above.
        SetWriteValuesDiagnosisData(result, DiagnosisAccess, w, EndPointAdapterData?.Name);
      }
    }

    public int TimeoutInMilliseconds
    {
      get
      {
        IEndPointAccessAdapter access = GetEndPointAccessAdapter();

        // Falls back to 5000 ms when there is no adapter or the instance is disposed. Otherwise
        // the adapter's own timeout is used.
        if(access == null || m_IsDisposed)
          return 5000;
        else
          return access.TimeoutInMilliseconds;
      }
    }

    public string Name
    {
      get { return EndPointAdapterData.Name; }
    }

    /// <summary>
    /// Adding an object that is already present changes nothing. Any new usage cancels a pending
    /// delayed disconnect, and a connect starts only if the manager is not already marked to be
    /// connected.
    /// </summary>
    public void AddUsage(object usageObject)
    {
      lock(this)
      {
        if(m_IsDisposed)
          return;

        if(m_Usages.Contains(usageObject))
          return;

        m_Usages.Add(usageObject);

        CancelDelayedDisconnectTask();
        if(m_Usages.Count >= 1 && !m_EndPointConnectionManager.ShouldBeConnected)
          TryConnectAsync();
      }
    }

    public void ReleaseUsage(object usageObject)
    {
      lock(this)
      {
        if(m_IsDisposed)
          return;

        if(!m_Usages.Contains(usageObject))
          return;

        m_Usages.Remove(usageObject);

        // When the last usage goes, only a delayed disconnect is scheduled. The method runs
        // synchronously up to its first await and re-enters this lock on the same thread.
        if(m_Usages.Count == 0)
        {
          try
          {
            if(!m_IsDisposed)
              StartDelayedDisconnectAsync();
          }
          catch(Exception ex)
          {
            AppTracer.WriteLine(ex);
          }
        }
      }
    }

    public bool IsUsedBy(object usageObject)
    {
      lock(this)
      {
        return m_Usages.Contains(usageObject);
      }
    }

    /// <summary>
    /// Only LocalDataPoints endpoints get an adapter here, initialized with two null arguments.
    /// Every other endpoint type returns null.
    /// </summary>
    public static IEndPointAccessAdapter CreateAndInitializeInternalAdapterOrNull(EndPointAdapterData adapterData, IDiagnosisAccess diagnosisAccess, LocalDataPointPersistenceStorage serverLocalDataPointStorage)
    {
      // Lokale Datenpunkte
      if(adapterData.EndPointType == EndPointType.LocalDataPoints)
      {
        ServerLocalDataPointsEndPointAccess result = new ServerLocalDataPointsEndPointAccess(diagnosisAccess, serverLocalDataPointStorage, adapterData);
        result.Initialize(null, null);
        return result;
      }
      return null;
    }

    protected static EndPointOperationResult CreateErrorResult(string errorMessage)
    {
      return new EndPointOperationResult
      {
        IsSucceeded = false,
        ErrorMessage = errorMessage
      };
    }

    protected static EndPointOperationResult CreateSucceededResult()
    {
      return new EndPointOperationResult
      {
        IsSucceeded = true
      };
    }

    /// <summary>
    /// Restores the wanted connection state from the usage count. It is called after a reset to
    /// reconnect when usages still exist.
    /// </summary>
    private void ManageConnection()
    {
      if(m_IsDisposed)
        return;

      lock(this)
      {
        if(m_Usages.Count == 0)
        {
          TryDisconnectAsync();
        }
        else
        {
          TryConnectAsync();
        }
      }
    }

    /// <summary>
    /// Coalesces resets: while a reset is queued, further calls return. The flag is cleared when
    /// ResetOverride starts, so a call arriving during the rebuild queues another reset.
    /// </summary>
    protected void ResetAsync()
    {
      if(m_IsResetAsyncPending)
        return;

      m_IsResetAsyncPending = true;
      Task.Run(ResetOverride);
    }

    protected virtual void ResetOverride()
    {
      try
      {
        m_IsResetAsyncPending = false;

        // Holds the adapter lock for the whole rebuild, so no adapter can be created from the old
        // manager state in between. The instance lock is taken inside it.
        lock(m_AdapterCreationLock)
        {
          if(m_IsDisposed)
            return;

          // The order matters. Cancel the pending delayed disconnect, disconnect and dispose the
          // old manager, mark the adapter uncreated so the next access calls the factory again,
          // install a fresh manager, then reconnect if usages remain.
          CancelDelayedDisconnectTask();
          TryDisconnectAsync();

          m_EndPointConnectionManager.Dispose();
          m_IsEndPointAccessAdapterInitialized = false;
          m_EndPointConnectionManager = new EndPointConnectionManager(this, m_HasAdapter, m_IsAdapterRequired);
          ManageConnection();
        }
      }
      catch(Exception ex)
      {
        AppTracer.WriteLine(ex);
      }
    }

    /// <summary>
    /// Example: release at t=0 and AddUsage at t=3000 completes cancelTask, so this returns without
    /// disconnecting. With no new usage, at t=7000 it disconnects if the usage count is still zero.
    /// </summary>
    private async void StartDelayedDisconnectAsync()
    {
        // Do not immediately disconnect.
      Task cancelTask;
      lock(this)
      {
        if(m_IsDisposed)
          return;
        CancelDelayedDisconnectTask();

        m_CancelDelayedDisconnectTask = new TaskCompletionSource<bool>();

        // Schedule immediate cancellation if there is a new connection attempt.
        cancelTask = m_CancelDelayedDisconnectTask.Task;
      }


      // Wait for disconnection delay or cancellation.
      // No possibility for task cancellation, so the cancellation task is inserted.
      await Task.WhenAny(cancelTask, Task.Delay(m_DisconnectDelayInMilliseconds));

      if(cancelTask.IsCompleted)
        return;

      try
      {
        lock(this)
        {
            // Check again.
          if(cancelTask.IsCompleted)
            return;

          if(m_Usages.Count == 0)
            TryDisconnectAsync();
        }
      }
      catch(Exception ex)
      {
        AppTracer.WriteLine(ex);
      }
    }

    /// <summary>
    /// Completing the source wakes the waiting StartDelayedDisconnectAsync. An exception from
    /// SetResult is ignored, and the field is cleared so the next delayed disconnect gets a fresh
    /// source.
    /// </summary>
    private void CancelDelayedDisconnectTask()
    {
      lock(this)
      {
        if(m_CancelDelayedDisconnectTask != null)
        {
          try
          {
              // cancel disconnect
            m_CancelDelayedDisconnectTask.SetResult(true);
          }
          catch(Exception)
          {}

          m_CancelDelayedDisconnectTask = null;
        }
      }
    }


    /// <summary>
    /// Produces "Name: PackageName". When Name is null, only the package name is used, or an empty
    /// string if there is none.
    /// </summary>
    public override string ToString()
    {
      string result = "";
      if(Name != null)
        result = Name + ": ";
      if(EndPointAdapterData != null && EndPointAdapterData.PackageDescription != null)
        result += EndPointAdapterData.PackageDescription.Name;

      return result;
    }


    #region IManagedEndPointAccessContext

    IEndPointAccessAdapter IManagedEndPointAccessContext.EndPointAccessAdapter
    {
      get { return GetEndPointAccessAdapter(); }
    }

    IEndPointDataStorage IManagedEndPointAccessContext.DataStorage
    {
      get
      {
        // Returns null once disposed, so the connection manager stops reaching the storage.
        if(m_IsDisposed)
          return null;

        return m_EndPointAccessStorage;
      }
    }

    string IManagedEndPointAccessContext.AdapterName
    {
      get { return EndPointAdapterData?.Name ?? "MissingAdapterName"; }
    }

    #endregion

    /// <summary>
    /// Returns null when the instance was disposed before the first creation, or when the factory
    /// threw or returned null. A failed attempt is not repeated until ResetOverride runs.
    /// </summary>
    private IEndPointAccessAdapter GetEndPointAccessAdapter()
    {
      lock(m_AdapterCreationLock)
      {
        if(!m_IsEndPointAccessAdapterInitialized && !m_IsDisposed)
        {
          try
          {
            m_InternalEndPointAccessAdapter = CreateAndInitializEndPointAccessAdapter();
          }
          catch(Exception ex)
          {
            AppTracer.WriteLine(ex);
          }

          m_IsEndPointAccessAdapterInitialized = true;
        }

        return m_InternalEndPointAccessAdapter;
      }
    }

    /// <summary>
    /// Example: with a connection wanted but not connecting or connected, a last connect at tick
    /// 10000 and the current tick at 17500 (above 17000), a retry starts. A retry does not set the
    /// wait flag. When the flag is set, the loop polls every 100 ms, about ten times at the default
    /// of 1000 ms. After that the flag is cleared, so later calls return at once until a non-retry
    /// connect sets it again.
    /// </summary>
    public void EnsureAdapterConnected(int maxWaitTimeInMilliseconds = 1000)
    {
      if(m_IsDisposed)
        return;

      EndPointConnectionManager.ConnectionState connectionState = m_EndPointConnectionManager.GetConnectionState();
      if(m_EndPointConnectionManager.ShouldBeConnected &&
        !EndPointConnectionManager.IsConnectingOrConnected(connectionState) &&
        SharedUtilities.GetTickCount64() > m_LastConnectTickCount + m_RetryConnectInterval)
      {
        TryConnectAsync(true);
      }

      if(!m_WaitForConnected)
        return;

      if(m_EndPointConnectionManager.IsConnectingOrDisconnecting())
      {
        long startTickCount = SharedUtilities.GetTickCount64();

        while(m_EndPointConnectionManager.IsConnectingOrDisconnecting() &&
          startTickCount + maxWaitTimeInMilliseconds > SharedUtilities.GetTickCount64() &&
          !m_IsDisposed)
        {
          Thread.Sleep(100);
        }
      }

      m_WaitForConnected = false;
    }

    /// <summary>
    /// Clears the wait flag and the manager's retry marker before asking it to disconnect.
    /// Exceptions are logged and not rethrown.
    /// </summary>
    private void TryDisconnectAsync()
    {
      lock(this)
      {
        m_WaitForConnected = false;
        EndPointConnectionManager connectionManager = m_EndPointConnectionManager;
        if(connectionManager == null)
          return;

        connectionManager.IsRetryConnect = false;

        try
        {
          connectionManager.TryDisconnectAsync();
        }
        catch(Exception ex)
        {
          AppTracer.WriteLine(ex);
        }
      }
    }

    /// <summary>
    /// The manager is captured at entry so the retry marker is set on that same instance. A
    /// non-retry connect sets the wait flag, so the next EnsureAdapterConnected call waits for the
    /// result.
    /// </summary>
    private void TryConnectAsync(bool isRetry = false)
    {
      lock(this)
      {
        if(m_IsDisposed)
          return;

        EndPointConnectionManager connectionManager = m_EndPointConnectionManager;

        try
        {
          m_EndPointConnectionManager?.TryConnectAsync();
          // Updated only when the manager call does not throw. This timestamp drives the 7000 ms
          // retry spacing in EnsureAdapterConnected.
          m_LastConnectTickCount = SharedUtilities.GetTickCount64();
        }
        catch(Exception ex)
        {
          AppTracer.WriteLine(ex);
        }
        finally
        {
          if(connectionManager != null)
            connectionManager.IsRetryConnect = isRetry;
          if(!isRetry)
            m_WaitForConnected = true;
        }
      }
    }

    /// <summary>
    /// Nothing is recorded when the result, diagnosis access or stopwatch is null. The lock on the
    /// endpoint's root diagnosis object keeps its related properties consistent when several calls
    /// finish together.
    /// </summary>
    private static void SetReadValuesDiagnosisData(string[] dataPoints, EndPointOperationResult result, DataPointAccessState[] valueResults, IDiagnosisAccess diagnosisAccess, DiagnosisStopWatch diagnosisStopWatch, string adapterName)
    {
      if(result == null || diagnosisAccess == null || diagnosisStopWatch == null)
        return;

      IDiagnosisObject diagnosisObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.EndPoint, adapterName);

      lock(diagnosisObject)
      {
        DateTime timestamp = DateTime.Now;
        // Example: three requested addresses with two returned states are logged as a hard error
        // giving both counts, and no timing is recorded.
        if(result.IsSucceeded && valueResults?.Length != dataPoints?.Length)
        {
          string errorMessage = String.Format("{0}: Wrong number of received values: DataPointsCount={1}, ValuesCount={2}", adapterName, dataPoints?.Length, valueResults?.Length);
          EndPointOperationResult hardError = EndPointOperationResultHelper.CreateErrorResult(errorMessage);
          diagnosisObject.SetPropertyValue((int) EndPointPropertyIdType.LastReadErrorText, timestamp, hardError);
          diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.EndPoint, adapterName, (int) EndPointPropertyIdType.LastReadErrorText, errorMessage);
          return;
        }

        if(result.IsSucceeded)
        {
          // Example: addresses A, B, C with states Valid, Error, Valid give "Read errors at: B".
          // Null or empty addresses are left out of the list. At least one requested data point is
          // needed.
          bool areSomeValuesBad = valueResults?.Any(a => a != DataPointAccessState.Valid) == true &&  dataPoints?.Length > 0;
          diagnosisObject.SetLastAndMaxTimeProperties(EndPointPropertyIdType.LastReadTime,
            EndPointPropertyIdType.MaxReadTime,
            timestamp,
            diagnosisStopWatch.GetElapsedTimeInMilliseconds());
          diagnosisObject.SetPropertyValue((int) EndPointPropertyIdType.LastReadDataPointsCount, timestamp, valueResults?.Length ?? 0);

          if(areSomeValuesBad)
          {
            List<string> dataPointsError = new List<string>();
            for(int i = 0; i < dataPoints.Length; i++)
            {
              if(valueResults[i] != DataPointAccessState.Valid)
              {
                string dataPointName = dataPoints[i];
                if(!String.IsNullOrEmpty(dataPointName))
                  dataPointsError.Add(dataPointName);
              }
            }
            string errorMessage = "Read errors at: " + string.Join(", ", dataPointsError);
            diagnosisObject.SetPropertyValue((int) EndPointPropertyIdType.LastReadErrorText, timestamp, errorMessage);
            diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.EndPoint, adapterName, (int) EndPointPropertyIdType.LastReadErrorText, errorMessage);
          }
          
        }
        else
        {
          // A failed operation records its error message as both the last read error and an active
          // error-log entry.
          diagnosisObject.SetPropertyValue((int) EndPointPropertyIdType.LastReadErrorText, timestamp, result.ErrorMessage);
          diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.EndPoint, adapterName, (int) EndPointPropertyIdType.LastReadErrorText, result.ErrorMessage);
        }
      }
    }

    /// <summary>
    /// Same guards and locking as the read variant. Success updates the last and maximum write
    /// times, and failure records the last write error.
    /// </summary>
    private static void SetWriteValuesDiagnosisData(EndPointOperationResult result, IDiagnosisAccess diagnosisAccess, DiagnosisStopWatch diagnosisStopWatch, string adapterName)
    {
      if(result == null || diagnosisAccess == null || diagnosisStopWatch == null)
        return;

      IDiagnosisObject diagnosisObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.EndPoint, adapterName);

      lock(diagnosisObject)
      {
        DateTime timestamp = DateTime.Now;

        if(result.IsSucceeded)
        {
          diagnosisObject.SetLastAndMaxTimeProperties(EndPointPropertyIdType.LastWriteTime,
            EndPointPropertyIdType.MaxWriteTime,
            timestamp,
            diagnosisStopWatch.GetElapsedTimeInMilliseconds());
        }
        else
        {
          diagnosisObject.SetPropertyValue((int) EndPointPropertyIdType.LastWriteErrorText, timestamp, result.ErrorMessage);
          diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.EndPoint, adapterName, (int) EndPointPropertyIdType.LastWriteErrorText, result.ErrorMessage);
        }
      }
    }
  }
}
