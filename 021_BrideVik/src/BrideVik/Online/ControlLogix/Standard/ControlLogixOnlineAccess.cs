using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using TalbeTor.HmiScreen.Online.Communication;
using BrideVik.Online.ControlLogix._Utilities;

namespace BrideVik.Online.ControlLogix.Standard
{
    /// <summary>
    /// Main class on online access
    /// </summary>
    public sealed class ControlLogixOnlineAccess : IOnlineAccessDriver, IOnlineAccess, IMultiDriverInstancesSupport, IServiceProvider, IOnlineAccessTimeoutSupport, IDisposable
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void Initialize(string param)
        {
            // configfile name
            m_CustomConfigFileName = param;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ControlLogixOnlineAccess()
        {
        }

        /// <summary>
        /// A config given here is reused by every Connect, so the settings file is never read for
        /// this instance.
        /// </summary>
        public ControlLogixOnlineAccess(ControlLogixControllerConfig controllerConfig)
        {
            if (controllerConfig == null)
            {
                throw new ArgumentNullException("controllerConfig");
            }
            m_ControllerConfig = controllerConfig;
        }
        
        /// <summary>
        /// Delegate of function like get and set value
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        internal delegate OnlineOperationResult PlcCall(IEnumerable<IOnlineValue> values);

        /// <summary>
        /// Close plc communication
        /// </summary>
        public void Dispose()
        {
            // Locks on the instance, the same lock every read, write and connect path uses.
            lock (this)
            {
                if (m_IsConnected)
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Connect to plc
        /// </summary>
        /// <returns>OnlineOperationResult for the connection</returns>
        public OnlineOperationResult Connect()
        {
            ConnectResult result = new ConnectResult("Connect error");
            lock (this)
            {
                if (m_IsConnected)
                {
                    Disconnect();
                }

                // A fresh holder per connection, so what was registered for an earlier connection
                // is dropped.
                m_LargeTagsHolder = new LargeTagsHolder();
                // get online access config settings
                if (m_ControllerConfig == null)
                {
                    m_ControllerConfig = new ControlLogixControllerConfig(m_CustomConfigFileName);
                }

                // Set on the holder after it is recreated; setting it earlier would be lost.
                if (m_ControllerConfig.CpuType == CpuType.Slc500)
                {
                    m_LargeTagsHolder.IsMultipleServiceRequestDenied = true;
                }

                try
                {
                    m_Plc = new ControlLogixClient(m_ControllerConfig.Address, m_ControllerConfig.CpuType, m_ControllerConfig.Port, m_ControllerConfig.ProcessorPath);
                    m_Plc.SocketTimeoutMilliseconds = m_ControllerConfig.SocketTimeoutMilliseconds;
                    m_Plc.CipRequestedPacketRateMilliseconds = m_ControllerConfig.CipRequestedPacketRateMilliseconds;
                    m_Plc.CipConnectionTimeoutMultiplier = m_ControllerConfig.CipConnectionTimeoutMultiplierValue;
                    m_Plc.CipTransactionTimeoutMilliseconds = m_ControllerConfig.CipTransactionTimeoutMilliseconds;
                    result = m_Plc.Connect();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                    // An exception while creating or connecting the client leaves m_Plc possibly
                    // set but m_IsConnected false.
                    return new OnlineOperationResult(e.Message, 0);
                }
                if (result.IsSucceeded)
                {
                    m_IsConnected = true;
                    OnIsConnected();
                }
            }

            // Checked outside the lock; result keeps the "Connect error" text if the client never
            // returned one.
            if (!m_IsConnected)
            {
                return new OnlineOperationResult(result.ErrorMessage, 0);
            }

            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Disconnect from plc
        /// </summary>
        /// <returns>OnlineOperationResult with the result of the disconnection</returns>
        public OnlineOperationResult Disconnect()
        {
            lock (this)
            {
                if (m_IsConnected)
                {
                    // Cleared before the client call so a throwing disconnect still leaves the
                    // adapter marked disconnected.
                    m_IsConnected = false;
                    try
                    {
                        m_Plc.Disconnect();
                    }
                    catch (Exception e)
                    {
                        // On failure this returns from inside the lock and skips the
                        // IsConnectedChanged notification below.
                        return new OnlineOperationResult(e.Message, 0);
                    }
                    finally
                    {
                        m_Plc = null;
                    }
                }
                m_Plc = null;
            }
            // Raised outside the lock, and also when nothing was connected.
            OnIsConnected();
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Check the connection to PLC
        /// </summary>
        /// <returns>True if it's connected</returns>
        public bool IsConnected
        {
            get { return m_IsConnected; }
        }

        public int TimeoutInMilliseconds
        {
            get
            {
                var controllerConfig = m_ControllerConfig;
                // Falls back to 5000 ms only while no config exists yet.
                return controllerConfig != null ? controllerConfig.SocketTimeoutMilliseconds : 5000;
            }
        }
        /// <summary>
        /// Get values of the specific tags in the given array
        /// </summary>
        /// <param name="values">The name values pair to be read</param>
        /// <returns>OnlineOperationResult with the result of the operation</returns>
        public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
        {
            OnlineOperationResult result = ExecutePlcCallWithRetry(GetValuesInternal, values);
            // Checked after the retries so a dead session is reported even when the call itself
            // returned success.
            if (!IsSocketConnected())
            {   // mark not connected
                m_IsConnected = false;
                OnIsConnected();
                return new OnlineOperationResult("Socket not connected", 0);
            }
            return result;
        }

        /// <summary>
        /// Set value to the specific tags in the given array
        /// </summary>
        /// <param name="values">The name values pair to be set</param>
        /// <returns>OnlineOperationResult with the result of the operation</returns>
        public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values)
        {
            OnlineOperationResult result = ExecutePlcCallWithRetry(SetValuesInternal, values);
            if (!IsSocketConnected())
            {   // mark not connected
                m_IsConnected = false;
                OnIsConnected();
                return new OnlineOperationResult("Socket not connected after writing values", 0);
            }
            return result;
        }
        
        /// <summary>
        /// Execute a call to Plc for read or write with a retry in case of error
        /// </summary>
        /// <param name="method">The PlcCall to use - usually GetValuesInternal or SetValuesInternal</param>
        /// <param name="values">Parameter values</param>
        /// <returns>OnlineOperationResult with the result of the operation</returns>
        private OnlineOperationResult ExecutePlcCallWithRetry(PlcCall method, IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                if (!IsConnected)
                {
                    return new OnlineOperationResult("Adapter not connected", 0);
                }

                // Cleared first so an error left from an earlier call does not trigger a retry.
                m_Plc.ClearLastSocketError();
                const int MaxTimes = 3;
                // Up to 3 attempts; each socket error reconnects the client before the next try,
                // and after the third the adapter disconnects.
                for (int i = 0; i < MaxTimes; i++)
                {
                    OnlineOperationResult onlineOperationResult = method(values);
                    SocketError socketError = m_Plc.LastSocketError;
                    if (socketError == SocketError.Success)
                    {
                        return onlineOperationResult;
                    }

					// Reconnect failures are swallowed; the next attempt then shows whether the
					// session came back.
					TryReconnect();
                }

                Disconnect();
                return new OnlineOperationResult("Socket error after operation", 0);
            }
        }

		private void TryReconnect()
        {
            try
            {
                m_Plc.Disconnect();
                m_Plc.Connect();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads the Plc's tag values (bulk optimized)
        /// This is only implemented due to the T7 base rewrite and only the AB-LogixNode based solution needs this optimization.
        /// For all others this currently is not necessary, so they do not have to use this function
        /// </summary>
        /// <param name="values">List of ONLINE VALUES for reading</param>
        /// <returns>OnlineOperationResult</returns>
        private OnlineOperationResult GetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                if (!IsConnected)
                {
                    return new OnlineOperationResult("Adapter not connected", 0);
                }

                return GetValuesInternalBulk(values);
            }
        }

        /// <summary>
        /// Converts an IEnumerable of objects into an Array with the same type as the first element of the IEnumerable
        /// This is required for plc.WriteTag since it only allows arrays when writing multiple values
        /// </summary>
        /// <param name="items">the Items for Array</param>
        /// <returns>an Array with the same Type as the first element of items</returns>
        private Array ToTypedArray(IEnumerable<object> items)
        {
            // Throws on an empty sequence or a null first element; every later element must fit
            // the first element's type.
            object[] itemsAsArray = items.ToArray();
            Array arrayInstance = Array.CreateInstance(itemsAsArray[0].GetType(), itemsAsArray.Length);
            for(int i=0; i<itemsAsArray.Length; i++)
            {
                arrayInstance.SetValue(itemsAsArray[i], i);
            }
            return arrayInstance;
        }

		#region ArrayInformation

		/// <summary>
		/// Returns the array information if the name is an array element and null if it's not an array element
		/// Example:
		/// 'param' --> returns null
		/// 'param(15)' --> returns 'param' with count 15
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static TagArrayInformation GetArrayInformation(string name)
		{
			// Only names ending in ")" are arrays; "arr1(153)" gives name "arr1" and count 153,
			// while "arr1(0)", "arr1(-1)" or "arr1(x)" return null and are read as plain tags.
			if (!name.EndsWith(")"))
			{
				return null;
			}
			try
			{
				int openingBracket = name.IndexOf('(');
				int closingBracket = name.IndexOf(')');
				if (openingBracket < 0 || closingBracket < 0)
				{
					return null;
				}
				int elementCount = (int)uint.Parse(name.Substring(openingBracket + 1, closingBracket - openingBracket - 1), CultureInfo.InvariantCulture);
				if (elementCount <= 0)
				{
					return null;
				}
				return new TagArrayInformation(name.Substring(0, openingBracket), elementCount);
			}
			catch (Exception)
			{
                return null;
			}
		}
		#endregion
        private OnlineOperationResult SetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                if (!IsConnected)
                {
                    return new OnlineOperationResult("Adapter not connected", 0);
                }

                // Writes in order and stops at the first failure, so earlier values stay written.
                foreach (IOnlineValue value in values)
                {
                    if (m_Plc.WriteTag(value.Description.Name, value.ExtendedValue) != WriteTagResultType.Succeeded)
                    {
                        return new OnlineOperationResult("Error while writing tag " + value.Description.Name, 0);
                    }
                }

                return OnlineOperationResult.Succeeded;
            }
        }

        private bool IsSocketConnected()
        {
            // Copied to a local so a concurrent Disconnect setting m_Plc to null cannot cause a
            // null dereference between the check and use.
            ControlLogixClient sessionCheck = m_Plc;
            return sessionCheck != null && sessionCheck.IsSessionAlive;
        }

        #region get/set
        /// <summary>
        /// Get values (bulk optimized)
        /// This is only implemented due to the T7 base rewrite and only the AB-LogixNode based solution needs this optimization.
        /// For all others this currently is not necessary, so they do not have to use this function
        /// </summary>
        /// <param name="values">List of ONLINE VALUES for reading</param>
        /// <returns>OnlineOperationResult</returns>
        private OnlineOperationResult GetValuesInternalBulk(IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                if (!IsConnected)
                {
					return new OnlineOperationResult("Adapter not connected", 0);
                }

                // Materialised once so results can be matched back by index after the bulk read.
                IOnlineValue[] onlineValues = values.ToArray();

                List<CipTagValue> requiredTags = new List<CipTagValue>(onlineValues.Length);
                List<IOnlineValue> requestedValues = new List<IOnlineValue>(onlineValues.Length);
                foreach (IOnlineValue onlineValue in onlineValues)
                {
                    try
                    {
						TagArrayInformation arrayInformation = GetArrayInformation(onlineValue.Description.Name);
						if (arrayInformation != null)
                        {
							// Counts above 65535 are cut to 65535 to fit the 16-bit element count.
							requiredTags.Add(new CipTagValue(arrayInformation.ArrayName, (ushort)(Math.Min(arrayInformation.Count, UInt16.MaxValue))));
                        }
                        else
                        {
							// always request a single element for all tags (otherwise a timeout occures when requesting >5000 UDTs)
							requiredTags.Add(new CipTagValue(onlineValue.Description.Name, 1));
                        }
                        requestedValues.Add(onlineValue);
                    }
                    catch (Exception e)
                    {
            
						// On this path no entry is added, so the value is left out of the matching
						// below.
						onlineValue.ExtendedValue = null;
						onlineValue.Quality = new OnlineValueQuality(false, "Could not read tag " + onlineValue.Description.Name + ": " + e.Message);
                    }
                }

                TagValue[] tagValues;
                try
                {
                    // The holder is passed so the reader can consult and record which tags are
                    // large and whether multi-service requests are allowed.
                    m_Plc.ReadTags(requiredTags.ToArray(), m_LargeTagsHolder);
                    tagValues = requiredTags.Select(tag => tag.Value).ToArray();
                }
                catch (Exception)
                {
                    // A failed bulk read marks every value bad below, yet the method still reports
                    // success.
                    tagValues = null;
                }

                for (int i = 0; i < requestedValues.Count; i++)
                {
                    IOnlineValue onlineValue = requestedValues[i];
                    // Missing results are treated as errors, so each value always gets either data
                    // or a bad quality.
                    TagValue valueForTag = tagValues != null ? tagValues[i] : null;
                    if (valueForTag == null)
                    {
                        valueForTag = new TagValue(TagValueResultType.Error);
                    }

                    if (valueForTag.ResultType != TagValueResultType.Succeeded)
                    {
                        onlineValue.ExtendedValue = null;
						onlineValue.Quality = new OnlineValueQuality(false, "Could not read tag " + onlineValue.Description.Name);
                        continue;
                    }

                    onlineValue.ExtendedValue = valueForTag.Value;
                }
                return OnlineOperationResult.Succeeded;
            }
        }
        #endregion

        // notifies when the online state changes
        public event EventHandler IsConnectedChanged;

        private void OnIsConnected()
        {
            // Copied to a local so an unsubscribe between the check and the call cannot cause a
            // null dereference.
            EventHandler handler = IsConnectedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        // services members
        #region IServiceProvider
        /// <summary>
        /// GetService
        /// </summary>
        /// <param name="serviceType">Type service</param>
        /// <returns>object</returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Returns this for any interface or base type the instance implements.
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (serviceType == typeof(IOnlineAccessDescription))
            {
                lock (this)
                {
                    // get online access config settings
                    if (m_ControllerConfig == null)
                    {
                        m_ControllerConfig = new ControlLogixControllerConfig(m_CustomConfigFileName);
                    }

                    return new OnlineAccessDescription(new Dictionary<string, string>(),
                                        true, SupportedDataTypes);
                }
            }

            return null;
        }

        private const int m_MaxRetriesBeforeDisconnect = 3;

        public static readonly List<string> SupportedDataTypes;

        static ControlLogixOnlineAccess()
        {
            SupportedDataTypes = new List<string>();
            // Every CipType member name is advertised as a supported data type.
            foreach (object type in Enum.GetValues(typeof(CipType)))
            {
                SupportedDataTypes.Add(type.ToString());
            }
        }

        private ControlLogixClient m_Plc = null;
        ControlLogixControllerConfig m_ControllerConfig = null;
        private volatile bool m_IsConnected;
        private string m_CustomConfigFileName = null;
        private volatile LargeTagsHolder m_LargeTagsHolder;
        #endregion
    }
}
