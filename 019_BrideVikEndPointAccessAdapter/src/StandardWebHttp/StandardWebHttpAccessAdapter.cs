/*
 * Manages one connection to a web end point and routes data access through it. Initialize stores
 * the address and parameters and derives the common configuration. Connect builds a client for the
 * chosen operation mode, keeps it only if the end point answers IsAlive, and raises
 * IsConnectedChanged. Reads, writes and table reads go through Call, which turns a missing
 * connection or an exception into an error result, and Disconnect cancels and disposes the client.
 * A non-null client field is the connected state, and it is assigned only under a lock on the
 * adapter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    /// <summary>
    /// Reaches a web end point through the client of the configured operation mode: Custom (PUT
    /// ReadValues/WriteValues/ReadDataTables, GET IsAlive) or Conventional (GET of JSON documents).
    /// The base address is "protocol://address:port/" plus the namespace in Custom mode. Client
    /// errors are returned as failed results carrying the request details.
    /// </summary>
    public class StandardWebHttpAccessAdapter : MarshalByRefObject, IEndPointAccessAdapter, IDataTableEndPointAccess, IAliveChecker, IServiceProvider
    {
        private string m_Address;
        private IEnumerable<OnlineNamedParameter> m_Parameters = new OnlineNamedParameter[0];
        /// <summary>
        /// Built from an empty parameter list so that TimeoutInMilliseconds has a value before
        /// Initialize runs.
        /// </summary>
        private CommonConfiguration m_CommonConfiguration = StandardWebHttpUtilities.GetCommonConfiguration(new OnlineNamedParameter[0]);
        /// <summary>
        /// Its token is handed to the client at creation, and it is cancelled by Disconnect.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        private EndPointAccessClientBase m_Client;

        public event EventHandler IsConnectedChanged;

        public bool IsConnected => m_Client != null;

        public int TimeoutInMilliseconds => m_CommonConfiguration.TimeoutInMilliseconds;

        /// <summary>
        /// A null address throws before anything is stored, while a null parameters argument throws
        /// after the address has already been replaced. The client reads these values only when
        /// Connect creates it, so changes apply from the next Connect.
        /// </summary>
        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            m_Address = address ?? throw new ArgumentNullException(nameof(address));
            m_Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            m_CommonConfiguration = StandardWebHttpUtilities.GetCommonConfiguration(parameters);
        }

        /// <summary>
        /// Creates the client and asks the end point whether it is alive.
        /// </summary>
        public EndPointOperationResult Connect()
        {
            // An empty address fails without touching an existing connection.
            if (string.IsNullOrEmpty(m_Address))
            {
                return AdapterUtilities.GetErrorResult("Missing address");
            }

            // Any previous connection is closed first, which raises IsConnectedChanged if it was
            // open.
            Disconnect();
            lock (this)
            {
                EndPointAccessClientBase client = null;
                var cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    client = CreateClient(cancellationTokenSource.Token);
                    // A client that reports not alive is treated like one that throws, so the
                    // catch below disposes it and reports the failure.
                    if (!client.IsAlive())
                    {
                        throw new NotSupportedException("The end point is not alive: " + client.BaseAddress);
                    }
                }
                catch (Exception ex)
                {
                    // The new token source is not stored on failure, so the adapter stays
                    // disconnected.
                    client?.Dispose();
                    return AdapterUtilities.GetErrorResult(GetErrorMessage(ex));
                }

                // Both fields are set only after the alive check succeeded, so IsConnected never
                // reports a client that failed it.
                m_CancellationTokenSource = cancellationTokenSource;
                m_Client = client;
            }

            // Raised outside the lock, after the new client is stored.
            IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            return AdapterUtilities.GetSucceededResult();
        }

        public EndPointOperationResult Disconnect()
        {
            bool wasConnected;
            lock (this)
            {
                // Captured before clearing, so the event fires only when a client was really
                // there; calling Disconnect twice raises it once.
                wasConnected = m_Client != null;
                try
                {
                    // The token is cancelled before the client is disposed. An exception from
                    // either step is ignored, and the fields are cleared regardless.
                    m_CancellationTokenSource?.Cancel();
                    m_Client?.Dispose();
                }
                catch (Exception)
                {
                }

                m_Client = null;
                m_CancellationTokenSource = null;
            }

            if (wasConnected)
            {
                IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            }

            return AdapterUtilities.GetSucceededResult();
        }

        /// <summary>
        /// The second lambda wraps an error result into each call's own result type; WriteValues
        /// returns it as is.
        /// </summary>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request) =>
            Call(client => client.ReadValues(request), error => new EndPointReadValuesResult { Result = error });

        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request) =>
            Call(client => client.WriteValues(request), error => error);

        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request) =>
            Call(client => client.ReadDataTables(request), error => new EndPointReadDataTablesResult { Result = error });

        /// <summary>
        /// Calls the connected client; without a connection, or when the call throws, the error result is wrapped instead.
        /// </summary>
        private T Call<T>(Func<EndPointAccessClientBase, T> call, Func<EndPointOperationResult, T> wrapError)
        {
            // The field is read once, so the null check and the call use the same client even if
            // Disconnect clears the field in between.
            var client = m_Client;
            if (client == null)
            {
                return wrapError(AdapterUtilities.GetErrorResult("Not connected"));
            }

            try
            {
                return call(client);
            }
            catch (Exception ex)
            {
                // Any exception from the client becomes an error result, so callers never see it
                // thrown.
                return wrapError(AdapterUtilities.GetErrorResult(GetErrorMessage(ex)));
            }
        }

        public bool IsAlive()
        {
            try
            {
                // No client and a check that throws both report false.
                return m_Client?.IsAlive() ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object GetService(Type serviceType)
        {
            // This class implements both interfaces itself, so it returns itself for either; any
            // other type gives null.
            if (AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IDataTableEndPointAccess)) ||
                AdapterUtilities.IsInterfaceEqual(serviceType, typeof(IAliveChecker)))
            {
                return this;
            }

            return null;
        }

        private EndPointAccessClientBase CreateClient(CancellationToken cancellationToken)
        {
            var scheme = m_CommonConfiguration.Protocol == ProtocolType.Https ? "https" : "http";
            var baseAddress = scheme + "://" + m_Address.Trim().TrimEnd('/') + ":" + m_CommonConfiguration.Port.ToString(CultureInfo.InvariantCulture) + "/";
            // Conventional mode ignores the namespace and uses its own configuration.
            if (m_CommonConfiguration.OperationMode == OperationMode.Conventional)
            {
                return new ConventionalEndPointAccessClient(cancellationToken, baseAddress, m_CommonConfiguration.TimeoutInMilliseconds,
                    StandardWebHttpUtilities.GetConventionalConfiguration(m_Parameters));
            }

            var customConfiguration = StandardWebHttpUtilities.GetCustomConfiguration(m_Parameters);
            if (!string.IsNullOrEmpty(customConfiguration.HttpNamespace))
            {
                baseAddress += customConfiguration.HttpNamespace.Trim('/') + "/";
            }

            return new CustomEndPointAccessClient(cancellationToken, baseAddress, m_CommonConfiguration.TimeoutInMilliseconds, customConfiguration);
        }

        private static string GetErrorMessage(Exception ex)
        {
            // An EndPointAccessClientException contributes its error type, method, URL and status
            // code; any other exception contributes only its Message.
            return (ex as EndPointAccessClientException)?.GetFullMessage() ?? ex.Message;
        }
    }
}
