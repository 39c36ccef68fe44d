using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Basic implementation of IEndPointAccessAdapter that is based on IOnlineAccessDriver.
    /// </summary>
    [Serializable]
    public abstract partial class AccessAdapterBase : MarshalByRefObject, IEndPointAccessAdapter
    {
        /// <summary>
        /// Gets parameters used to open a connection.
        /// </summary>
        public IEnumerable<OnlineNamedParameter> Parameters
        {
            get { return m_Parameters; }
        }

        /// <summary>
        /// Gets the address used to open a connection.
        /// </summary>
        public String Address
        {
            get { return m_Address; }
        }

        /// <summary>
        /// Gets the underlying online access object.
        /// </summary>
        public IOnlineAccessDriver InnerOnlineAccess
        {
            get { return m_OnlineAccess; }
        }

        #region IEndPointAccessAdapter

        /// <summary>
        /// Initialize driver properties.
        /// </summary>
        /// <param name="address">Connection address.</param>
        /// <param name="parameters">Connection parameters.</param>
        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            // Null is rejected here, but an empty address is accepted and only turned into an
            // "Address not set" error by Connect.
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            m_Address = address;
            m_Parameters = parameters;
        }

        /// <summary>
        /// Gets a value indicating whether an access object is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (m_OnlineAccess == null)
                {
                    return false;
                }
                return m_OnlineAccess.IsConnected;
            }
        }

        /// <summary>
        /// Gets timeout in milliseconds used for communications.
        /// </summary>
        public int TimeoutInMilliseconds
        {
            get
            {
                // Falls back to 5000 ms when the driver lacks IOnlineAccessTimeoutSupport and also
                // before any driver exists, since a null reference fails the "is" test.
                if (m_OnlineAccess is IOnlineAccessTimeoutSupport)
                {
                    return (m_OnlineAccess as IOnlineAccessTimeoutSupport).TimeoutInMilliseconds;
                }

                return 5000;
            }
        }

        /// <summary>
        /// Open a connection to an online access device.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public EndPointOperationResult Connect()
        {
            // BeforeConnect runs before the address check and AfterConnect runs in the finally, so
            // both hooks run even when Connect returns an error or throws.
            BeforeConnect();
            try
            {
                if (String.IsNullOrEmpty(m_Address) || m_Parameters == null)
                {
                    return CreateErrorResult("Address not set");
                }
                // The previous driver is disconnected and disposed before it is replaced, and the
                // disconnect hooks fire too. Disconnect takes the lock on its own, so between it
                // and the lock below m_OnlineAccess is null and reads return null.
                Disconnect();

                lock (this)
                {
                    // If CreateOnlineAccess or the driver's Connect throws, the exception reaches
                    // the caller after AfterConnect runs, with no result object.
                    m_OnlineAccess = CreateOnlineAccess();
                    return ToEndPointOperationResult(m_OnlineAccess.Connect());
                }
            }
            finally
            {
                AfterConnect();
            }
        }

        /// <summary>
        /// Is called after a connection is opened via Connect.
        /// </summary>
        protected virtual void AfterConnect()
        {
        }

        /// <summary>
        /// Is called before a connection is opened via Connect.
        /// </summary>
        protected virtual void BeforeConnect()
        {
        }

        /// <summary>
        /// Close the connection to an online access device.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public EndPointOperationResult Disconnect()
        {
            BeforeDisconnect();

            try
            {
                lock (this)
                {
                    {
                        try
                        {
                            // Any exception from the driver's Disconnect or Dispose is swallowed,
                            // so this method always reports success.
                            if (m_OnlineAccess != null)
                            {
                                m_OnlineAccess.Disconnect();

                                if (m_OnlineAccess is IDisposable)
                                {
                                    (m_OnlineAccess as IDisposable).Dispose();
                                }

                                m_OnlineAccess = null;
                            }
                        }
                        catch (Exception)
                        {
                            // All errors are ignored.
                        }
                    }
                }
            }
            finally
            {
                AfterDisconnect();
            }

            return CreateSucceededResult();
        }

        /// <summary>
        /// Is called after Disconnect is called.
        /// </summary>
        protected virtual void AfterDisconnect()
        {
        }

        /// <summary>
        /// Is called before Disconnect is called.
        /// </summary>
        protected virtual void BeforeDisconnect()
        {
        }

        /// <summary>
        /// Reads online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>A result or null.</returns>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            // A missing driver, a request without data points and a failed read all come back as
            // null rather than as an error result.
            var values = ReadValuesNative(request);
            if (values == null)
            {
                return null;
            }

            var result = new EndPointReadValuesResult();
            result.Result = CreateSucceededResult();
            // Entries left null by ReadValuesNative are also passed to CreateDataPointValueResult,
            // so the result keeps one entry per requested data point.
            result.Values = values.Select(a => CreateDataPointValueResult(a)).ToArray();

            return result;
        }

        #endregion

        /// <summary>
        /// Reads online values using native OnlineValue.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>OnlineValues or null.</returns>
        public OnlineValue[] ReadValuesNative(EndPointReadValuesRequest request)
        {
            lock (this)
            {
                if (m_OnlineAccess == null)
                {
                    return null;
                }

                if (request.DataPoints == null)
                {
                    return null;
                }

                var onlineValues = new List<OnlineValue>();
                // Data points that CreateOnlineValue cannot map are left out of the driver call,
                // and their request positions are recorded so the result can be realigned.
                var notCreatedOnlineValueIndexes = new List<int>();
                int index = 0;
                foreach (var dataPoint in request.DataPoints)
                {
                    var value = CreateOnlineValue(dataPoint);
                    if (value != null)
                    {
                        onlineValues.Add(value);
                    }
                    else
                    {
                        notCreatedOnlineValueIndexes.Add(index);
                    }

                    ++index;
                }

                try
                {
                    // The read is all or nothing: a failure or exception gives null for every data
                    // point and the driver's error text is dropped.
                    if (!m_OnlineAccess.GetValues(onlineValues).IsSucceeded)
                    {
                        Trace.WriteLine("Error: " + this.GetType().Name + " returns null in ReadValuesNative");
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                // The indexes are ascending, so inserting in order restores each position.
                // Example: request [A, B, C] with B unmapped gives [A, C], and inserting null at 1
                // gives [A, null, C].
                notCreatedOnlineValueIndexes.ForEach(a => onlineValues.Insert(a, null));

                return onlineValues.ToArray();
            }
        }

        /// <summary>
        /// Write online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>The result of the operation.</returns>
        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            lock (this)
            {
                if (request == null)
                {
                    throw new ArgumentNullException("request");
                }

                if (m_OnlineAccess == null)
                {
                    return CreateErrorResult("Online access not set");
                }

                // A null from CreateOnlineValues means nothing is sent to the driver.
                var onlineValues = CreateOnlineValues(request.DataPointValues);
                if (onlineValues == null)
                {
                    return CreateErrorResult("Error while setting values");
                }

                return ToEndPointOperationResult(m_OnlineAccess.SetValues(onlineValues));
            }
        }

        /// <summary>
        /// Convert a string to a native type.
        /// </summary>
        /// <typeparam name="T">The type to convert to.</typeparam>
        /// <param name="parameters">String representation of a native value.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="defaultValue">Value to use if key is not defined.</param>
        /// <returns>A native value.</returns>
        public static T GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T defaultValue)
        {
            if (String.IsNullOrEmpty(parameterName))
            {
                return defaultValue;
            }

            if (parameters == null)
            {
                return defaultValue;
            }

            // Names are compared after invariant lower-casing, so "Timeout" matches "timeout".
            // With duplicate names the first one wins.
            var parameter = parameters.FirstOrDefault(a => a.Name.ToLowerInvariant() == parameterName.ToLowerInvariant());
            if (parameter != null)
            {
                String value = parameter.Value;

                // A parameter that is present but empty gives default(T), not defaultValue. For
                // example, "Timeout=" read as int gives 0.
                if (String.IsNullOrEmpty(value))
                {
                    return default(T);
                }
                else if (typeof(T).IsEnum)
                {
                    // Enum.Parse is case-sensitive and also accepts numeric text. An unknown name
                    // throws, and the exception reaches the caller.
                    return (T)Enum.Parse(typeof(T), value);
                }
                else
                {
                    // The invariant culture makes "1.5" parse the same on every machine. Text that
                    // cannot be converted throws FormatException or InvalidCastException.
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Convert a string to a native type.
        /// </summary>
        /// <typeparam name="T">The type to convert to.</typeparam>
        /// <param name="parameterName">A parameter name.</param>
        /// <param name="defaultValue">Value to use if key is not defined.</param>
        /// <returns>A native value.</returns>
        protected T GetParameter<T>(string parameterName, T defaultValue)
        {
            return GetParameter(m_Parameters, parameterName, defaultValue);
        }

        /// <summary>
        /// Convert to an EndPointOperationResult.
        /// </summary>
        /// <param name="result">The source to convert.</param>
        /// <returns>An EndPointOperationResult.</returns>
        private static EndPointOperationResult ToEndPointOperationResult(OnlineOperationResult result)
        {
            var operationResult = new EndPointOperationResult();
            operationResult.IsSucceeded = result.IsSucceeded;
            operationResult.ErrorMessage = result.ErrorMessage;
            operationResult.ErrorId = result.ErrorId;

            return operationResult;
        }

        /// <summary>
        /// Create a error result.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>A result.</returns>
        private static EndPointOperationResult CreateErrorResult(string errorMessage)
        {
            var result = new EndPointOperationResult();
            result.IsSucceeded = false;
            result.ErrorMessage = errorMessage;
            return result;
        }

        /// <summary>
        /// Create a success result.
        /// </summary>
        /// <returns>A result.</returns>
        private static EndPointOperationResult CreateSucceededResult()
        {
            var result = new EndPointOperationResult();
            result.IsSucceeded = true;
            return result;
        }
    }
}
