/*
 * Adapts an online access driver, which a subclass creates, to the end point access interfaces.
 * Initialize stores the address and named parameters. Connect drops any earlier driver, then
 * creates and connects a new one. Disconnect disconnects, disposes and clears that driver. Reads
 * and writes call the current driver while holding a lock on the adapter, and subclasses turn data
 * points into online values. Read results map back to per-data-point results in request order,
 * with each value converted to a culture-invariant string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public abstract class AccessAdapterBase
        : MarshalByRefObject
        , IEndPointAccessAdapter
        , IEndPointAccess
    {
        #region Fields

        /// <summary>
        /// Current driver, or null before Connect and after Disconnect; it is replaced only while
        /// holding the lock on this adapter, and volatile so IsConnected and TimeoutInMilliseconds
        /// see the latest reference without locking.
        /// </summary>
        private volatile IOnlineAccessDriver m_OnlineAccess;
        /// <summary>
        /// Set only by Initialize; Connect refuses to run while this is null or empty.
        /// </summary>
        private string m_Address;
        private IEnumerable<OnlineNamedParameter> m_Parameters;

        #endregion

        #region Properties
        public IEnumerable<OnlineNamedParameter> Parameters
        {
            get { return m_Parameters; }
        }

        public string Address
        {
            get { return m_Address; }
        }

        public IOnlineAccessDriver InnerOnlineAccess
        {
            get { return m_OnlineAccess; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Both arguments must be non-null, but an empty address is accepted here and rejected
        /// later by Connect with "Missing address".
        /// </summary>
        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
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

        protected abstract IOnlineAccessDriver CreateOnlineAccess();

        public bool IsConnected
        {
            // False whenever no driver exists, so a never-connected or disconnected adapter
            // reports not connected.
            get { return m_OnlineAccess != null && (m_OnlineAccess?.IsConnected ?? false); }
        }

        public EndPointOperationResult Connect()
        {
            // BeforeConnect runs before the address check, and the finally block runs AfterConnect
            // even when the method returns early for a missing address or the driver throws.
            BeforeConnect();
            try
            {
                if (String.IsNullOrEmpty(m_Address) || m_Parameters == null)
                {
                    return AdapterUtilities.GetErrorResult("Missing address");
                }

                // Releases any earlier driver first, which also runs the BeforeDisconnect and
                // AfterDisconnect hooks nested inside the connect hooks; the lock is reentrant, so
                // this call works whether or not the lock is held.
                Disconnect();

                lock (this)
                {
                    // The new driver is stored before Connect is called on it, so it stays in
                    // place even when connecting fails, and a later Disconnect can still release
                    // it.
                    m_OnlineAccess = CreateOnlineAccess();
                    var operationResult = m_OnlineAccess.Connect();
                    return operationResult.ToEndPointOperationResult();
                }
            }
            finally
            {
                AfterConnect();
            }
        }

        protected virtual void AfterConnect()
        {
        }

        protected virtual void BeforeConnect()
        {
        }

        public EndPointOperationResult Disconnect()
        {
            BeforeDisconnect();

            try
            {
                // Errors from the driver's Disconnect or Dispose are swallowed, so this method
                // returns the succeeded result whatever happens.
                lock (this)
                {
                    try
                    {
                        if (m_OnlineAccess != null)
                        {
                            m_OnlineAccess.Disconnect();
                            if (m_OnlineAccess is IDisposable)
                            {
                                ((IDisposable) m_OnlineAccess).Dispose();
                            }
                            m_OnlineAccess = null;
                        }
                    }
                    catch (Exception)
                    {
                        // silently eat
                    }
                }
            }
            finally
            {
                AfterDisconnect();
            }
            return AdapterUtilities.GetSucceededResult();
        }

        protected virtual void AfterDisconnect()
        {
        }

        protected virtual void BeforeDisconnect()
        {
        }

        public int TimeoutInMilliseconds
        {
            get
            {
                // Yields null when there is no driver or it lacks timeout support, and in both
                // cases the property falls back to 5000 ms.
                var tsa = m_OnlineAccess as IOnlineAccessTimeoutSupport;
                if (tsa != null)
                {
                    return tsa.TimeoutInMilliseconds;
                }
                return 5000;
            }
        }

        protected abstract List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints);

        protected abstract OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint);

        /// <summary>
        /// Raw read outcome: Result is required, and Values is null on every error path but, on
        /// success, holds one entry per requested data point, with null where no online value could
        /// be created.
        /// </summary>
        public class OnlineValuesResult
        {
            public OnlineOperationResult Result { get; }
            public OnlineValue[] Values { get; }
            public OnlineValuesResult(OnlineOperationResult result, OnlineValue[] onlineValues)
            {
                Result = result ?? throw new ArgumentNullException("result");
                Values = onlineValues;
            }
        }

        public event EventHandler IsConnectedChanged
        {
            // Subscriptions are accepted and discarded, so handlers added here are never invoked.
            add { }
            remove { }
        }

        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            var result = ReadValuesNative(request);
            // A null native result means the request had no data points; a missing driver instead
            // yields an error result with null Values, which passes through below as Values =
            // null.
            if (result == null)
            {
                return new EndPointReadValuesResult
                {
                    Result = AdapterUtilities.GetErrorResult("No data points given"),
                    Values = null
                };
            }
            // Each entry, including null placeholders, becomes its own DataPointValueResult, so
            // the output array lines up index for index with request.DataPoints.
            var dataPointValues = result.Values?.Select(a => CreateDataPointValueResult(a)).ToArray();
            return new EndPointReadValuesResult
            {
                Result = result.Result.ToEndPointOperationResult(),
                Values = dataPointValues
            };
        }
        
        public OnlineValuesResult ReadValuesNative(EndPointReadValuesRequest request)
        {
            lock (this)
            {
                if (m_OnlineAccess == null)
                {
                    return CreateErrorReadValuesResult("Adapter not set");
                }
                // Returning null rather than an error result is how ReadValues tells "no data
                // points" apart from other failures.
                if (request.DataPoints == null || request.DataPoints.Length == 0)
                {
                    return null;
                }
                var onlineValues = new List<OnlineValue>();
                var nullIndices = new List<int>();
                var index = 0;
                foreach (var ps7DataPoint in request.DataPoints)
                {
                    var onlineValue = CreateOnlineValue(ps7DataPoint);
                    if (onlineValue != null)
                    {
                        onlineValues.Add(onlineValue);
                    }
                    else
                    {
                        // Remembers where a data point produced no online value, so its slot can
                        // be restored after the driver call.
                        nullIndices.Add(index);
                    }
                    ++index;
                }

                try
                {
                    var result = m_OnlineAccess.GetValues(onlineValues);
                    if (!result.IsSucceeded)
                    {
                        Trace.WriteLine("Error: " + GetType().Name + " returns null in ReadValuesNative");
                        return CreateErrorReadValuesResult(result);
                    }
                }
                catch (Exception ex)
                {
                    return CreateErrorReadValuesResult(ex.Message);
                }

                // Indices are reinserted in ascending order, which restores original positions.
                // Example: points A, B, C with B unmappable give [A, C] and nullIndices [1];
                // inserting null at 1 yields [A, null, C].
                nullIndices.ForEach(a =>
                {
                    onlineValues.Insert(a, null);
                });

                return CreateSucceededReadValuesResult(onlineValues);
            }
        }
        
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
                    return AdapterUtilities.GetErrorResult("OnlineAccess not set");
                }

                // A subclass returns null here to signal that the request's values cannot be
                // converted.
                var onlineValues = CreateOnlineValues(request.DataPointValues);
                if (onlineValues == null)
                {
                    return AdapterUtilities.GetErrorResult("Can't create online values");
                }

                try
                {
                    var result = m_OnlineAccess.SetValues(onlineValues);
                    var operationResult = result.ToEndPointOperationResult();
                    if (!operationResult.IsSucceeded)
                    {
                        Trace.WriteLine("Error: " + GetType().Name + " error while setting values");
                    }
                    // Only the message and success flag are copied into a new result; the ErrorId
                    // from the driver result is not carried over.
                    return new EndPointOperationResult
                    {
                        ErrorMessage = operationResult.ErrorMessage,
                        IsSucceeded = operationResult.IsSucceeded
                    };
                }
                catch (Exception ex)
                {
                    return new EndPointOperationResult
                    {
                        ErrorMessage = ex.Message,
                        IsSucceeded = false
                    };
                }
            }
        }

        /// <summary>
        /// Any one of three signals makes a value boolean: a bool payload, a bit description, or a
        /// data type equal to "BOOL" in any letter case.
        /// </summary>
        protected virtual bool IsBooleanValue(IOnlineValue onlineValue) => 
            onlineValue.ExtendedValue is bool ||
            onlineValue.Description.IsBit ||
            String.Compare(onlineValue.Description.DataType, "BOOL", StringComparison.InvariantCultureIgnoreCase) == 0;

        protected virtual string GetValueAsInvariantString(IOnlineValue onlineValue)
        {
            string result;
            if (IsBooleanValue(onlineValue))
            {
                // Only a raw Value of exactly 1 gives "1"; any other value, such as 2, gives "0".
                result = onlineValue.Value == 1 ? "1" : "0";
            }
            else
            {
                // The invariant culture keeps the decimal separator fixed, so 3.5 becomes "3.5" on
                // every machine rather than "3,5" under some locales.
                result = Convert.ToString(onlineValue.ExtendedValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            return result;
        }

        public static T GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName,
            T defaultValue)
        {
            if (String.IsNullOrEmpty(parameterName))
            {
                return defaultValue;
            }
            if (parameters == null)
            {
                return defaultValue;
            }
            // Names match case-insensitively, and when names repeat the first match wins. Example:
            // parameter "Timeout" = "1500" and GetParameter<int>("timeout", 5000) returns 1500.
            var parameter = parameters.FirstOrDefault(a => a.Name.ToLowerInvariant() == parameterName.ToLowerInvariant());
            if (parameter != null)
            {
                var value = parameter.Value;
                // An empty value counts as absent and yields the default instead of a conversion
                // attempt.
                if (String.IsNullOrEmpty(value))
                {
                    return defaultValue;
                }
                if (typeof(T).IsEnum)
                {
                    // Enum.Parse matches member names case-sensitively and throws for unknown
                    // names, so a bad enum setting surfaces as an exception rather than the
                    // default.
                    return (T)Enum.Parse(typeof(T), value);
                }
                // Parses with the invariant culture and throws when the text does not fit T, for
                // example "abc" requested as int.
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        protected T GetParameter<T>(string parameterName, T defaultValue)
        {
            return GetParameter(m_Parameters, parameterName, defaultValue);
        }

        private static OnlineValuesResult CreateErrorReadValuesResult(string errorMessage)
        {
            return new OnlineValuesResult(new OnlineOperationResult(errorMessage, 0), null);
        }

        private static OnlineValuesResult CreateErrorReadValuesResult(OnlineOperationResult result)
        {
            return new OnlineValuesResult(result, null);
        }

        /// <summary>
        /// Copies the values into an array so the result keeps a fixed snapshot, with null entries
        /// preserved.
        /// </summary>
        private OnlineValuesResult CreateSucceededReadValuesResult(IEnumerable<OnlineValue> onlineValues)
        {
            if (onlineValues != null)
            {
                var onlineValueArray = onlineValues.ToArray();
                return new OnlineValuesResult(OnlineOperationResult.Succeeded, onlineValueArray);
            }
            return new OnlineValuesResult(OnlineOperationResult.Succeeded, null);
        }

        /// <summary>
        /// Checks run in a fixed order: missing value, bad quality, missing payload, conversion
        /// failure; the first that applies decides the error message, and only a value passing all
        /// four is Valid.
        /// </summary>
        public DataPointValueResult CreateDataPointValueResult(IOnlineValue onlineValue)
        {
            if (onlineValue == null)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Error,
                    Value = null,
                    ErrorMessage = "Online value not found"
                };
            }

            // The quality's own error message is passed through, so callers see the driver's
            // reason.
            if (!onlineValue.Quality.IsGood)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Error,
                    ErrorMessage = onlineValue.Quality.ErrorMessage,
                    Value = null
                };
            }

            if (onlineValue.ExtendedValue == null)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Error,
                    ErrorMessage = "Unknown error",
                    Value = null
                };
            }
            string value;
            try
            {
                value = GetValueAsInvariantString(onlineValue);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Error,
                    ErrorMessage = "Conversion error",
                    Value = null
                };
            }
            return new DataPointValueResult
            {
                Value = value,
                AccessState = DataPointAccessState.Valid
            };
        }
        #endregion
    }
}
