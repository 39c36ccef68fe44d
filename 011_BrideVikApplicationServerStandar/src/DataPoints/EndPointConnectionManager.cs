/*
 * Keeps one endpoint's adapter connected or disconnected on a background worker thread.
 * TryConnectAsync and TryDisconnectAsync only record the latest requested action and start a
 * worker if none is running. The worker takes that action and either connects and then loads
 * stored data, or saves and then disconnects. It repeats while a newer request has arrived in the
 * meantime. Only the last request is kept, so a connect followed quickly by a disconnect leaves
 * just the disconnect waiting. The waiting and running actions, the worker reference and the
 * desired state are shared between callers and worker under m_StateAccessLock, and each outcome is
 * traced and written to the endpoint's diagnosis object.
 */
using System;
using System.Threading;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    /// <summary>
    /// When no adapter is required, the public requests return at once and both state queries
    /// report the endpoint as connected.
    /// </summary>
    internal sealed class EndPointConnectionManager: IDisposable
    {
        /// <summary>
        /// Supplies the adapter, data storage, diagnosis access and adapter name; the adapter is
        /// read from it again on each use because it may be null.
        /// </summary>
        private readonly IManagedEndPointAccessContext m_ManagedEndPointAccessContext;
        /// <summary>
        /// Fixed at construction; while a connection is wanted, GetEndPointConnectionState reports
        /// ConnectionError whenever this is false.
        /// </summary>
        private readonly bool m_HasAdapter;
        /// <summary>
        /// When false, connect and disconnect requests are ignored.
        /// </summary>
        private readonly bool m_IsAdapterRequired;
        /// <summary>
        /// The action the worker is running now; ExecuteAction sets and clears it under
        /// m_StateAccessLock, and it is null while idle.
        /// </summary>
        private ConnectionAction? m_CurrentExecutionAction;
        /// <summary>
        /// The latest requested action not yet taken by the worker; a new request overwrites it, so
        /// at most one action waits.
        /// </summary>
        private ConnectionAction? m_PendingExcecutionAction;
        /// <summary>
        /// True when the last queued request was Connect; volatile so the state queries can read it
        /// without taking the lock.
        /// </summary>
        private volatile bool m_ShouldBeConnected;
        /// <summary>
        /// Non-null while a worker runs, which QueueJob checks so that it does not start a second
        /// worker.
        /// </summary>
        private Thread m_Thread;
        /// <summary>
        /// Passed to TryConnect: when true, the Connecting diagnosis state is not written, and
        /// GetEndPointConnectionState reports a connecting adapter as ConnectionError instead of
        /// InitialConnecting.
        /// </summary>
        private volatile bool m_IsRetryConnect;
        /// <summary>
        /// Set by Dispose; afterwards QueueJob drops requests and the worker skips a waiting
        /// connect.
        /// </summary>
        private volatile bool m_IsDisposed;

        public bool ShouldBeConnected { get { return m_ShouldBeConnected; } }
        public bool IsRetryConnect
        {
            get { return m_IsRetryConnect; }
            set { m_IsRetryConnect = value; }
        }

        /// <summary>
        /// Guards both actions and m_Thread together, so queuing, taking and finishing a job always
        /// see a consistent set.
        /// </summary>
        private readonly object m_StateAccessLock = new object();

        public EndPointConnectionManager([NotNull] IManagedEndPointAccessContext context, bool hasAdapter, bool isAdapterRequired)
        {
            m_ManagedEndPointAccessContext = context ?? throw new ArgumentNullException(nameof(context));
            m_HasAdapter = hasAdapter; // z.B. hier fehlt Adapter auch im Error-Scenario
            m_IsAdapterRequired = isAdapterRequired;
        }

        /// <summary>
        /// Only marks the manager disposed; the adapter is not disposed here (see note), and a
        /// worker already running finishes its current action.
        /// </summary>
        public void Dispose()
        {
            // HINWEIS: Wenn der Adapter je Endpoint nicht flchendeckend mit using-Pattern
            // disposed wird, so darf der Dispose-Aufruf auf einen Endpoint an dieser Stelle nicht vorgenommen werden,
            // da auch andere Referenzen auf diesem dann invalidierten Endpoint-Adapter bestehen knnen.
            m_IsDisposed = true;

            lock (m_StateAccessLock)
            {
                var thread = m_Thread;
            }
        }

        /// <summary>
        /// Returns at once; the outcome is seen later through the state queries and the diagnosis
        /// data.
        /// </summary>
        public void TryConnectAsync()
        {
            if (!m_IsAdapterRequired)
                return;

            QueueJob(ConnectionAction.Connect);
        }

        /// <summary>
        /// A connect that is still waiting is replaced by this disconnect, while a connect already
        /// running completes first.
        /// </summary>
        public void TryDisconnectAsync()
        {
            if (!m_IsAdapterRequired)
                return;

            QueueJob(ConnectionAction.Disconnect);
        }

        public ConnectionState GetConnectionState()
        {
            return GetConnectionStateInternal();
        }

        /// <summary>
        /// Checks run in priority order: not required, not wanted, no adapter, first connect
        /// attempt, then connected or error. Example: adapter required, connect queued,
        /// m_HasAdapter true and IsRetryConnect false gives InitialConnecting; the same with
        /// IsRetryConnect true gives ConnectionError until the adapter reports connected.
        /// </summary>
        public EndPointConnectionState GetEndPointConnectionState()
        {
            // HINWEIS: Schleifen ist hier theoretisch bei Verbindungs-Sequenzen aufgetreten die sich wiederholen.
            // Es ist aber nicht ganz sicher, dass sich das hierauf auch bezog.
            // Von daher war die Annahme war, dass das nicht relevant sein sollte, weil der Aufruf der GetEndPointConnectionState()-Methode im Hintergrund laufen soll.
            // Das Locking-Statement habe ich eingebaut, damit der Zugriff auf die beiden Thread-Global bool-Variablen m_ShouldBeConnected/m_IsRetryConnect korrekt ist.
            // Es knnte auch sein das die Locking-Statements keine Probleme machen.

            lock (this)
            {
                if (!m_IsAdapterRequired)
                    return EndPointConnectionState.ConnectionEstablished;

                var connectionState = GetConnectionState();

                // A requested disconnect, or no request at all since construction, reports None
                // whatever the adapter is doing.
                if (!ShouldBeConnected)
                    return EndPointConnectionState.None;

                // z.B. im Fehlerfall (Bei Kommunikationsfehler wird Adapter auf null gesetzt)
                if (!m_HasAdapter)
                    return EndPointConnectionState.ConnectionError;

                if (GetConnectionState() == ConnectionState.Connecting && !IsRetryConnect)
                    return EndPointConnectionState.InitialConnecting;

                return connectionState != ConnectionState.Connected
                    ? EndPointConnectionState.ConnectionError
                    : EndPointConnectionState.ConnectionEstablished;
            }
        }

        public bool IsConnectingOrConnected()
        {
            return IsConnectingOrConnected(GetConnectionState());
        }

        /// <summary>
        /// True only while a queued or running job is in progress; a settled Connected or
        /// Disconnected gives false.
        /// </summary>
        public bool IsConnectingOrDisconnecting()
        {
            var state = GetConnectionState();
            return state == ConnectionState.Connecting || state == ConnectionState.Disconnecting;
        }

        public static bool IsConnectingOrConnected(ConnectionState connectionState)
        {
            return connectionState == ConnectionState.Connecting || connectionState == ConnectionState.Connected;
        }

        /// <summary>
        /// Runs on the worker thread and connects only if the adapter is not already connected. The
        /// result decides the diagnosis entry: a missing adapter or any exception gives an error
        /// result, while an already connected adapter gives null, so no connect diagnosis is
        /// written.
        /// </summary>
        private static void TryConnect(IManagedEndPointAccessContext context, bool isRetryConnect)
        {
            var performanceMeter = new DiagnosisStopWatch();
            var adapterName = context.AdapterName;

            // Declared outside the try so that the trace in finally can show the adapter's
            // IsConnected, or an empty value if the adapter was never read.
            IEndPointAccessAdapter adapter = null;
            AppTracer.WriteLine("BEGIN CONNECT '" + adapterName + "'");
            var connectResult = EndPointOperationResultHelper.CreateSucceededResult();
            try
            {
                adapter = context.EndPointAccessAdapter;
                var storage = context.DataStorage;

                // The early return still runs finally, so the missing adapter is recorded as a
                // connect error.
                if (adapter is null)
                {
                    connectResult = EndPointOperationResultHelper.CreateErrorResult("Adapter not specified");
                    return;
                }

                // For an already connected adapter the result becomes null, which makes
                // SetConnectDiagnosisData skip the update.
                if (!adapter.IsConnected)
                {
                    // Only a first attempt marks the endpoint Connecting in diagnosis; retries
                    // leave the previous state shown.
                    if (!isRetryConnect)
                    {
                        SetConnectingDiagnosisData(context);
                    }
                    connectResult = ConnectAndLoad(adapter, storage);
                }
                else
                    connectResult = null;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                connectResult = EndPointOperationResultHelper.CreateErrorResult(ex.Message);
            }
            finally
            {
                AppTracer.WriteLine($"END CONNECT '{adapterName}': IsConnected={adapter?.IsConnected} ({performanceMeter.GetElapsedTimeInMilliseconds()} ms)");

                SetConnectDiagnosisData(performanceMeter, connectResult, context.DiagnosisAccess, context.AdapterName);
            }
        }

        /// <summary>
        /// Saves stored data through the adapter, then disconnects. A failed save is only traced
        /// and does not stop the disconnect, while a failure of Disconnect or of reading the
        /// context becomes an error result. An adapter that is already disconnected gives a null
        /// result, which SetDisconnectDiagnosisData ignores.
        /// </summary>
        private static void TryDisconnect(IManagedEndPointAccessContext context)
        {
            var adapterName = context.AdapterName;
            // Environment.TickCount counts milliseconds; the difference taken in finally gives the
            // duration.
            var startTime = Environment.TickCount;

            AppTracer.WriteLine("BEGIN DISCONNECT '" + adapterName + "'");
            var disconnectResult = EndPointOperationResultHelper.CreateSucceededResult();
            try
            {
                var adapter = context.EndPointAccessAdapter;
                // Returns with the initial succeeded result, so finally still records a disconnect
                // in diagnosis.
                if (adapter is null)
                    return;

                var storage = context.DataStorage;
                if (adapter.IsConnected)
                {
                    if (storage != null)
                    {
                        // The inner try keeps a failing save from skipping adapter.Disconnect.
                        try
                        {
                            // Speichern am Ende der Verbindungssitzung
                            storage.TrySave(adapter);
                        }
                        catch (Exception ex)
                        {
                            AppTracer.WriteLine(ex);
                        }
                    }

                    adapter.Disconnect();
                }
                else
                    disconnectResult = null;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                disconnectResult = EndPointOperationResultHelper.CreateErrorResult(ex.Message);
            }
            finally
            {
                AppTracer.WriteLine($"END DISCONNECT '{adapterName}' ({(Environment.TickCount - startTime)} ms)");

                SetDisconnectDiagnosisData(disconnectResult, context.DiagnosisAccess, context.AdapterName);
            }
        }

        /// <summary>
        /// Stored data is loaded only after a successful connect and only when storage exists;
        /// otherwise the adapter's own connect result is returned unchanged. A load failure turns
        /// the successful connect into an error result carrying the exception message.
        /// </summary>
        private static EndPointOperationResult ConnectAndLoad(IEndPointAccessAdapter endPointAccessAdapter, IEndPointDataStorage dataStorage)
        {
            var connectResult = endPointAccessAdapter.Connect();

            EndPointOperationResult result;
            if (connectResult.IsSucceeded && dataStorage != null)
            {
                try
                {
                    dataStorage.TryLoad(endPointAccessAdapter);
                    result = EndPointOperationResultHelper.CreateSucceededResult();
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    result = EndPointOperationResultHelper.CreateErrorResult(e.Message);
                }
            }
            else
                return connectResult;

            return result;
        }

        /// <summary>
        /// Overwrites any waiting action, starts a worker only if none is running, and sets the
        /// desired state, all under the lock. A finishing worker therefore either sees the new
        /// action or has already cleared m_Thread, in which case a new worker is started here.
        /// </summary>
        private void QueueJob(ConnectionAction action)
        {
            lock (m_StateAccessLock)
            {
                if (m_IsDisposed)
                    return;

                m_PendingExcecutionAction = action;
                if (m_Thread == null)
                {
                    m_Thread = new Thread(ExecuteAction);
                    m_Thread.Start();
                }
                // Taken from the action just stored, so the last request wins: Connect gives true,
                // Disconnect gives false.
                m_ShouldBeConnected = m_PendingExcecutionAction == ConnectionAction.Connect;
            }
        }

        /// <summary>
        /// Takes the waiting action under the lock and runs it outside the lock, so requests and
        /// state queries are not blocked during the adapter call. Under the lock again, it either
        /// clears m_Thread or calls itself for a newer request. Example: while a connect runs, a
        /// disconnect and then a connect are queued; only the second connect waits, and if the
        /// first succeeded, the recursive call finds the adapter connected and does nothing.
        /// </summary>
        private void ExecuteAction(object obj)
        {
            lock (m_StateAccessLock)
            {
                m_CurrentExecutionAction = m_PendingExcecutionAction;
                m_PendingExcecutionAction = null;
            }

            if (m_CurrentExecutionAction == ConnectionAction.Connect)
            {
                // After Dispose a waiting connect is dropped and the worker ends here.
                if (m_IsDisposed)
                    return;  // hier wtrde der Job aus der Queue geworfen

                // An adapter that is already connected is not reconnected, so repeated connect
                // requests cost only this check.
                if (!IsAdapterConnected())
                {
                    TryConnect(m_ManagedEndPointAccessContext, m_IsRetryConnect);
                }
            }
            else if (m_CurrentExecutionAction == ConnectionAction.Disconnect)
            {
                // A missing or already disconnected adapter still gets a succeeded disconnect
                // written to diagnosis, so the shown state follows the request.
                if (IsAdapterConnected())
                {
                    TryDisconnect(m_ManagedEndPointAccessContext);
                }
                else
                    SetDisconnectDiagnosisData(new EndPointOperationResult() { IsSucceeded = true }, m_ManagedEndPointAccessContext.DiagnosisAccess, m_ManagedEndPointAccessContext.AdapterName);
            }

            bool continueWithPendingAction;
            lock (m_StateAccessLock)
            {
                // Checking for a waiting action and clearing m_Thread happen in the same lock as
                // QueueJob, so a request arriving now is never left without a worker.
                continueWithPendingAction = m_PendingExcecutionAction != null;
                m_CurrentExecutionAction = null;
                if (!continueWithPendingAction)
                {
                    m_Thread = null;
                }
            }

            // Each later request is handled by one more recursive call on the same worker thread.
            if (continueWithPendingAction)
                ExecuteAction(null);
        }

        /// <summary>
        /// A null adapter counts as not connected.
        /// </summary>
        private bool IsAdapterConnected()
        {
            return m_ManagedEndPointAccessContext.EndPointAccessAdapter?.IsConnected ?? false;
        }

        /// <summary>
        /// A queued action takes precedence over the running one, and both over the adapter's own
        /// flag, so a disconnect queued during a running connect reports Disconnecting at once.
        /// </summary>
        private ConnectionState GetConnectionStateInternal()
        {
            if (!m_IsAdapterRequired)
                return ConnectionState.Connected;

            lock (m_StateAccessLock)
            {
                if (m_ManagedEndPointAccessContext.EndPointAccessAdapter is null)
                    return ConnectionState.Disconnected;

                if (m_PendingExcecutionAction != null)
                    return m_PendingExcecutionAction == ConnectionAction.Connect ? ConnectionState.Connecting : ConnectionState.Disconnecting;

                if (m_CurrentExecutionAction != null)
                    return m_CurrentExecutionAction == ConnectionAction.Connect ? ConnectionState.Connecting : ConnectionState.Disconnecting;

                return m_ManagedEndPointAccessContext.EndPointAccessAdapter.IsConnected ? ConnectionState.Connected : ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Skips when the result is null (adapter was already connected) or diagnosis is
        /// unavailable. Otherwise it writes Connected or ConnectionError, on failure also the error
        /// text and an active error entry, and finally the connect time into the last and max time
        /// properties.
        /// </summary>
        private static void SetConnectDiagnosisData(DiagnosisStopWatch diagnosisStopWatch, EndPointOperationResult connectResult, IDiagnosisAccess diagnosisAccess, string adapterName)
        {
            if (diagnosisStopWatch is null || connectResult is null || diagnosisAccess is null)
                return;

            // The stopwatch was started at the top of TryConnect, so this time covers reading the
            // context, connecting and loading stored data.
            var connectTime = diagnosisStopWatch.GetElapsedTimeInMilliseconds();

            var lastExecution = DateTime.Now;
            var endPointObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.EndPoint, adapterName);
            // Locking the diagnosis object keeps these property writes together with respect to
            // other code that locks the same object.
            lock (endPointObject)
            {
                var state = connectResult.IsSucceeded ? DiagnosisEndPointConnectionState.Connected : DiagnosisEndPointConnectionState.ConnectionError;
                endPointObject.SetPropertyValue((int)EndPointPropertyIdType.CurrentConnectionState, lastExecution, state);
                if (!connectResult.IsSucceeded)
                {
                    endPointObject.Set(EndPointPropertyIdType.LastConnectErrorText, lastExecution, connectResult.ErrorMessage);
                    diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.EndPoint, adapterName, (int)EndPointPropertyIdType.LastConnectErrorText, connectResult.ErrorMessage);
                }
                endPointObject.SetLastAndMaxTimeProperties(EndPointPropertyIdType.LastConnectTime, EndPointPropertyIdType.MaxConnectTime, lastExecution, connectTime);
            }
        }

        /// <summary>
        /// Skips when the result is null (adapter was already disconnected); otherwise it sets the
        /// current state to None, also after a failed disconnect, and stamps the disconnect time.
        /// </summary>
        private static void SetDisconnectDiagnosisData(EndPointOperationResult disconnectResult, IDiagnosisAccess diagnosisAccess, string adapterName)
        {
            if (disconnectResult is null || diagnosisAccess is null)
                return;

            var endPointObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.EndPoint, adapterName);
            var lastDisconnect = DateTime.Now;

            lock (endPointObject)
            {
                endPointObject.SetPropertyValue((int)EndPointPropertyIdType.CurrentConnectionState, lastDisconnect, DiagnosisEndPointConnectionState.None);
                if (!disconnectResult.IsSucceeded)
                {
                    endPointObject.Set(EndPointPropertyIdType.LastDisconnectedOn, lastDisconnect, disconnectResult.ErrorMessage);
                }
                endPointObject.Set(EndPointPropertyIdType.LastDisconnectedOn, lastDisconnect, DateTime.Now);
            }
        }

        /// <summary>
        /// Called only before a first connect attempt; it locks the diagnosis object the same way
        /// as the other diagnosis writers.
        /// </summary>
        private static void SetConnectingDiagnosisData(IManagedEndPointAccessContext context)
        {
            // Hier erst bei erstem Verbindungsversuch.
            if (context.DiagnosisAccess != null)
            {
                var lastConnect = DateTime.Now;
                var endPointObject = context.DiagnosisAccess.GetRootObject(DiagnosisObjectType.EndPoint, context.AdapterName);
                lock (endPointObject)
                {
                    endPointObject.SetPropertyValue((int)EndPointPropertyIdType.CurrentConnectionState, lastConnect, DiagnosisEndPointConnectionState.Connecting);
                }
            }
        }

        public enum ConnectionAction
        {
            Connect,
            Disconnect,
        }

        /// <summary>
        /// Connecting and Disconnecting come only from a queued or running action, never from the
        /// adapter itself.
        /// </summary>
        public enum ConnectionState
        {
            Connected,
            Connecting,
            Disconnected,
            Disconnecting,
        }
    }
}
