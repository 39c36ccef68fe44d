/*
 * Gives access to a Windows application through channels made by a NetTcpChannelFactory.
 * Initialize only stores the channel name, timeout, address and data point context type. Connect
 * first runs TestConnection, which opens a short-lived channel, checks the application's interface
 * version and closes it again. Only after that test passes does Connect create the lasting channel
 * and set IsConnected, which raises IsConnectedChanged. Reads and writes get that channel through
 * GetEndPointAccess, which rebuilds it when it is no longer open. All public operations lock on
 * the instance, and errors from the channel are returned as error results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Provides access to a windows application.
    /// </summary>
    public partial class WindowsApplicationAccessAdapter : IEndPointAccessAdapter, IEndPointAdapterAccessConnectionTest, IDataTableEndPointAccess
    {
        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public WindowsApplicationAccessAdapter()
        {
            // This one factory serves the test channel, the lasting channel and any replacement
            // channel, for the whole life of the instance.
            m_ApplicationChannelFactory = new NetTcpChannelFactory();
        }

        /// <summary>
        /// Sets initialization parameters.
        /// </summary>
        /// <param name="address">The address to connect. See IEndPointAccessAdapter.Address.</param>
        /// <param name="parameters">Parameters to be used. ChannelName, Timeout.</param>
        public virtual void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            // GetParameter matches names case-insensitively. A missing parameter gives the default
            // given here, but a parameter present with an empty value gives default(T): an empty
            // Timeout gives 0, not the default timeout.
            var channelName = AccessAdapterBase.GetParameter(parameters, ChannelName, ChannelNameDefaultValue);
            var timeout = AccessAdapterBase.GetParameter(parameters, TimeoutMillisecondsParameterName, TimeoutMillisecondsParameterNameDefaultValue);
            // Enum values are parsed with Enum.Parse, so an unknown name throws here rather than
            // falling back to Global.
            var dataPointContextType = AccessAdapterBase.GetParameter(parameters, DataPointContextTypeParameterName, DataPointContextType.Global);

            // Goes through the protected virtual overload, so derived adapters can take part in
            // initialization.
            Initialize(address, channelName, timeout, dataPointContextType);
        }

        #region IEndPointAccessAdapter

        /// <summary>
        /// Gets a value indicating whether an access object is connected.
        /// </summary>
        public bool IsConnected
        {
            // Reflects only the flag kept by UpdateIsConnected. It is not a live check of the
            // channel, which may have faulted since.
            get { return m_IsConnected; }
        }

        /// <summary>
        /// Gets timeout in milliseconds used for communications.
        /// </summary>
        public int TimeoutInMilliseconds
        {
            get { return m_TimeoutMilliseconds; }
        }

        /// <summary>
        /// Open a connection to an online access device.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public virtual EndPointOperationResult Connect()
        {
            lock (this)
            {
                // An adapter that is already connected returns success at once, without testing
                // again or replacing its channel.
                if (!m_IsConnected)
                {
                    var connectionTestRequest = new EndPointConnectionTestRequest() { LanguageId = "en" };
                    // TestConnection opens and closes a channel of its own; the lasting channel is
                    // created only once this test succeeds.
                    var result = TestConnection(connectionTestRequest);
                    if (result == null || result.IsSucceeded == false)
                    {
                        // Falls back to "Error" because CreateErrorResult throws on null text. The
                        // catch path of TestConnection returns no ResultText, so it lands here.
                        return CreateErrorResult((result?.ResultText) ?? "Error");
                    }
                    // CreateClient sets IsConnected to true only if creating the channel succeeds.
                    return CreateClient();
                }
                return CreateSucceededResult();
            }
        }

        /// <summary>
        /// Close the connection to an online access device.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public virtual EndPointOperationResult Disconnect()
        {
            lock (this)
            {
                try
                {
                    // CloseClient ignores errors from closing the channel. Exceptions that reach
                    // this catch therefore come from IsConnectedChanged handlers raised inside it.
                    CloseClient();
                }
                catch (Exception ex)
                {
                    return CreateErrorResult(ex.Message);
                }
                return CreateSucceededResult();
            }
        }

        /// <summary>
        /// Is called when the IsConnected state changed.
        /// </summary>
        public event EventHandler IsConnectedChanged;

        /// <summary>
        /// Reads online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>A result.</returns>
        public virtual EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            lock (this)
            {
                // Returns null while disconnected, and may replace a channel that is no longer
                // open before it is used.
                var endPointAccess = GetEndPointAccess();
                if (endPointAccess == null)
                {
                    var result = new EndPointReadValuesResult();
                    result.Result = CreateErrorResult("EndPointAccess not found");
                    return result;
                }

                try
                {
                    // The service result is passed through unchanged. A channel exception becomes
                    // a result whose Result holds the message and whose Values are not set.
                    return endPointAccess.ReadValues(request);
                }
                catch (Exception ex)
                {
                    var result = new EndPointReadValuesResult();
                    result.Result = CreateErrorResult(ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads data table values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>A result.</returns>
        public virtual EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            lock (this)
            {
                var endPointAccess = GetEndPointAccess();
                if (endPointAccess == null)
                {
                    var result = new EndPointReadDataTablesResult();
                    result.Result = CreateErrorResult("EndPointAccess not found");
                    return result;
                }

                try
                {
                    // The channel is typed as IWindowsApplicationEndPointAccess. If it does not
                    // also implement IDataTableEndPointAccess, the InvalidCastException is caught
                    // below and reported as an error result.
                    return ((IDataTableEndPointAccess)endPointAccess).ReadDataTables(request);
                }
                catch (Exception ex)
                {
                    var result = new EndPointReadDataTablesResult();
                    result.Result = CreateErrorResult(ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Writes online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>The result of the operation.</returns>
        public virtual EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            lock (this)
            {
                var endPointAccess = GetEndPointAccess();
                if (endPointAccess == null)
                {
                    return CreateErrorResult("EndPointAccess not found");
                }

                try
                {
                    // As with reads, exceptions from the channel are turned into an error result
                    // carrying their message.
                    return endPointAccess.WriteValues(request);
                }
                catch (Exception ex)
                {
                    return CreateErrorResult(ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes an instance of this type.
        /// </summary>
        /// <param name="address">Connection address.</param>
        /// <param name="channelName">The channel name.</param>
        /// <param name="timeoutMilliseconds">The timeout in milliseconds.</param>
        /// <param name="dataPointContextType">The type of the data point context.</param>
        protected virtual void Initialize(string address, string channelName, int timeoutMilliseconds, DataPointContextType dataPointContextType)
        {
            m_ChannelName = channelName;
            m_TimeoutMilliseconds = timeoutMilliseconds;
            m_Address = address;
            m_DataPointContextType = dataPointContextType;
            m_Initialized = true;
        }

        /// <summary>
        /// Updates IsConnected and calls IsConnectedChanged if needed.
        /// </summary>
        /// <param name="newIsConnected">The new value of IsConnected.</param>
        protected virtual void UpdateIsConnected(bool newIsConnected)
        {
            // The event fires only on a real change, so calling this with true twice raises
            // IsConnectedChanged once.
            if (m_IsConnected != newIsConnected)
            {
                m_IsConnected = newIsConnected;

                // The delegate is copied first, so a handler unsubscribing on another thread
                // between the check and the call cannot cause a null reference.
                var isConnectedChanged = IsConnectedChanged;
                if (isConnectedChanged != null)
                {
                    isConnectedChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the EndPointAccess.
        /// </summary>
        /// <returns>An IWindowsApplicationEndPointAccess instance.</returns>
        private IWindowsApplicationEndPointAccess GetEndPointAccess()
        {
            // Callers already hold this monitor; C# locks are reentrant, so taking it again here
            // does not block.
            lock (this)
            {
                if (!m_IsConnected)
                {
                    return null;
                }

                var closeClient = false;
                // Channels that do not implement ICommunicationObject have no state to check, so
                // they are replaced only when the field is null.
                var communicationObject = m_OnlineAccessClient as ICommunicationObject;
                if (communicationObject != null)
                {
                    // Any state other than Opened, such as Faulted or Closed, marks the channel as
                    // stale.
                    closeClient = communicationObject.State != CommunicationState.Opened;
                }

                if (closeClient || m_OnlineAccessClient == null)
                {
                    try
                    {
                        if (communicationObject != null)
                        {
                            // Abort is used because a faulted channel cannot be closed gracefully;
                            // any error from it is ignored, since a new channel replaces it
                            // anyway.
                            communicationObject.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The replacement uses the same channel name and timeout as CreateClient, and
                    // IsConnected stays true.
                    m_OnlineAccessClient = m_ApplicationChannelFactory.CreateChannel<IWindowsApplicationEndPointAccess>(m_ChannelName, m_TimeoutMilliseconds);
                }

                return m_OnlineAccessClient;
            }
        }

        /// <summary>
        /// Creates the online access client.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        private EndPointOperationResult CreateClient()
        {
            try
            {
                m_OnlineAccessClient = m_ApplicationChannelFactory.CreateChannel<IWindowsApplicationEndPointAccess>(m_ChannelName, m_TimeoutMilliseconds);

                // Set only after CreateChannel returns, so a failed creation never reports a
                // connected state.
                UpdateIsConnected(true);

                return CreateSucceededResult();
            }
            catch (Exception ex)
            {
                UpdateIsConnected(false);
                return CreateErrorResult(ex.Message);
            }
        }

        /// <summary>
        /// Closes the online access client.
        /// </summary>
        private void CloseClient()
        {
            if (m_OnlineAccessClient != null)
            {
                // IsConnected is cleared before the channel closes, so handlers see false even if
                // closing then fails.
                UpdateIsConnected(false);
                try
                {
                    m_ApplicationChannelFactory.CloseChannel(m_OnlineAccessClient);
                }
                catch (Exception)
                {
                }
                // Cleared whether or not closing succeeded, so a later Connect starts from a fresh
                // channel.
                m_OnlineAccessClient = null;
            }
        }

        /// <summary>
        /// Tests the client connection.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>A result.</returns>
        public ConnectionTestResult TestConnection(EndPointConnectionTestRequest request)
        {
            // Declared outside the try block so that the finally block can close it on every path.
            EndpointAccessAdapter.WindowsApplication.Library.Internal.IWindowsApplicationAdapterInterfaceVersion endPointAccess = null;

            try
            {
                endPointAccess = m_ApplicationChannelFactory.CreateChannel<EndpointAccessAdapter.WindowsApplication.Library.Internal.IWindowsApplicationEndPointAccess>(m_ChannelName, m_TimeoutMilliseconds);
                {
                    if (endPointAccess == null)
                    {
                        return new ConnectionTestResult() { IsSucceeded = false, ResultText = "Endpoint not found." };
                    }

                    // Version.Parse throws on a null or badly formed string; the catch below turns
                    // that into a failed test with no text.
                    var version = Version.Parse(endPointAccess.GetInterfaceVersion());
                    // Only a higher application version is rejected. For example, 2.1 against an
                    // adapter version of 2.0 fails, while 2.0 or 1.9 passes.
                    if (version > EndpointAccessAdapter.WindowsApplication.Library.Internal.WindowsApplicationInterfaceVersion.InterfaceVersion)
                    {
                        return new ConnectionTestResult() { IsSucceeded = false, ResultText = "Application has been found but interface version of the used library in the application is higher than the adapter version. Please update the adapter to a newer version." };
                    }
                }
            }
            catch (Exception)
            {
                return new ConnectionTestResult() { IsSucceeded = false };
            }
            finally
            {
                // Runs on every exit, including the early returns, so the test channel is closed
                // before the lasting channel is created.
                m_ApplicationChannelFactory.CloseChannel(endPointAccess);
            }
            return new ConnectionTestResult() { IsSucceeded = true };
        }

        /// <summary>
        /// Creates a success result.
        /// </summary>
        /// <returns>A result.</returns>
        private static EndPointOperationResult CreateSucceededResult()
        {
            var result = new EndPointOperationResult();
            result.IsSucceeded = true;
            return result;
        }

        /// <summary>
        /// Creates an error result.
        /// </summary>
        /// <param name="errorText">The error text.</param>
        /// <returns>A result.</returns>
        private static EndPointOperationResult CreateErrorResult(string errorText)
        {
            // Callers pass either literal texts or exception messages; Connect substitutes "Error"
            // so that this check is not reached with null.
            if (errorText == null)
            {
                throw new ArgumentNullException("errorText");
            }

            var result = new EndPointOperationResult();
            result.IsSucceeded = false;
            result.ErrorMessage = errorText;
            return result;
        }
    }
}
