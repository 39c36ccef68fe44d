/*
 * Connects to an endpoint through a driver that the subclass supplies, and answers read and write
 * requests through that driver as endpoint result objects. Initialize only stores the address and
 * parameters. Connect checks them, tears down any previous driver through Disconnect, then asks
 * the subclass for a fresh driver and connects it. Reads turn each requested data point into an
 * online value, fetch all of them in one GetValues call, and put back null slots for points that
 * could not be turned into values, so results keep the request's order. Writes, reads and the
 * driver swap all serialize on lock(this), and driver failures come back as error results rather
 * than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting;
using TalbeTor.HmiScreen.Online.Communication;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public abstract class AccessAdapterBase : MarshalByRefObject, IEndPointAccessAdapter, IEndPointAccess
    {
        /// <summary>
        /// The current driver, or null when there is no connection; it is replaced under the lock,
        /// and being volatile lets IsConnected and TimeoutInMilliseconds read it without taking the
        /// lock.
        /// </summary>
        private volatile IOnlineAccessDriver m_OnlineAccess;
        private string m_Address;
        private IEnumerable<OnlineNamedParameter> m_Parameters;

        /// <summary>
        /// Pairs the driver's operation result with the values it read; Values is null on every
        /// error path.
        /// </summary>
        public class OnlineValuesResult
        {
            public OnlineOperationResult Result { get; }
            public OnlineValue[] Values { get; }

            public OnlineValuesResult(OnlineOperationResult result, OnlineValue[] onlineValues)
            {
                // Result is mandatory, while a null Values array is allowed and means no values.
                Result = result ?? throw new ArgumentNullException(nameof(result));
                Values = onlineValues;
            }
        }

        /// <summary>
        /// Called once per Connect, so every connect works on a newly created driver.
        /// </summary>
        protected abstract IOnlineAccessDriver CreateOnlineAccess();
        /// <summary>
        /// Used by WriteValues; returning null makes the write fail with "Can't create online
        /// values".
        /// </summary>
        protected abstract List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints);
        /// <summary>
        /// Returning null marks the data point as not convertible; its slot in the read result then
        /// stays null and surfaces as ProfileNotFound.
        /// </summary>
        protected abstract OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint);

        public IEnumerable<OnlineNamedParameter> Parameters => m_Parameters;

        public string Address => m_Address;

        public IOnlineAccessDriver InnerOnlineAccess => m_OnlineAccess;

        /// <summary>
        /// Only stores the values and does not connect; an empty address passes here but is
        /// rejected later by Connect.
        /// </summary>
        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            m_Address = address;
            m_Parameters = parameters;
        }

        /// <summary>
        /// False whenever no driver has been created yet or the last one was disconnected.
        /// </summary>
        public bool IsConnected =>
            m_OnlineAccess != null ? m_OnlineAccess?.IsConnected ?? false : false;

        public EndPointOperationResult Connect()
        {
            // BeforeConnect runs before validation, and AfterConnect sits in finally, so both
            // hooks run even when validation returns early or the driver throws.
            BeforeConnect();
            try
            {
                if (string.IsNullOrEmpty(m_Address) || m_Parameters == null)
                {
                    return AdapterUtilities.GetErrorResult("Missing address");
                }

                // Drops and disposes any previous driver before creating the new one; Disconnect
                // takes the lock itself and runs its own hooks inside the connect hooks.
                Disconnect();

                lock (this)
                {
                    // The new driver is stored before its Connect result is known, so it stays in
                    // place even when that result reports failure.
                    m_OnlineAccess = CreateOnlineAccess();
                    return m_OnlineAccess.Connect().ToEndPointOperationResult();
                }
            }
            finally
            {
                AfterConnect();
            }
        }

        protected virtual void AfterConnect() { }
        protected virtual void BeforeConnect() { }

        /// <summary>
        /// Always reports success; exceptions from the driver's Disconnect or Dispose are
        /// swallowed, and AfterDisconnect still runs.
        /// </summary>
        public EndPointOperationResult Disconnect()
        {
            BeforeDisconnect();
            try
            {
                lock (this)
                {
                    try
                    {
                        if (m_OnlineAccess != null)
                        {
                            m_OnlineAccess.Disconnect();
                            if (m_OnlineAccess is IDisposable disposable)
                            {
                                disposable.Dispose();
                            }
                            m_OnlineAccess = null;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            }
            finally
            {
                AfterDisconnect();
            }
            return AdapterUtilities.GetSucceededResult();
        }

        protected virtual void AfterDisconnect() { }

        protected virtual void BeforeDisconnect() { }

        /// <summary>
        /// 5000 ms is the fallback when there is no driver or the driver does not expose a timeout.
        /// </summary>
        public int TimeoutInMilliseconds =>
            m_OnlineAccess is IOnlineAccessTimeoutSupport timeoutSupport ? timeoutSupport.TimeoutInMilliseconds : 5000;
        /// <summary>
        /// The accessors discard every handler, so subscribers are never stored and never notified.
        /// </summary>
        public event EventHandler IsConnectedChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// A null native result, which means an empty request, becomes success with an empty array;
        /// otherwise each value, including null slots, is mapped through
        /// CreateDataPointValueResult, and on error Values stays null.
        /// </summary>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            var result = ReadValuesNative(request);
            if (result == null)
            {
                return new EndPointReadValuesResult
                {
                    Result = AdapterUtilities.GetSucceededResult(),
                    Values = new DataPointValueResult[0]
                };
            }
            return new EndPointReadValuesResult
            {
                Result = result.Result.ToEndPointOperationResult(),
                Values = result.Values?.Select(a => CreateDataPointValueResult(a)).ToArray()
            };
        }

        /// <summary>
        /// Also used directly by DataTableAccess, which needs the raw online values instead of
        /// converted strings.
        /// </summary>
        public OnlineValuesResult ReadValuesNative(EndPointReadValuesRequest request)
        {
            lock (this)
            {
                if (m_OnlineAccess == null)
                {
                    return CreateErrorReadValuesResult("Adapter not set");
                }

                // Null is returned instead of a result object; callers read it as success with
                // nothing to report.
                if (request.DataPoints == null || request.DataPoints.Length == 0)
                {
                    // valid but no result
                    return null;
                }

                var onlineValues = new List<OnlineValue>();

                // Request positions whose data point could not be turned into an online value,
                // kept in ascending order.
                var errorConversionIndizes = new List<int>();

                var dataPoints = request.DataPoints;
                int index = 0;

                foreach (var dataPoint in dataPoints)
                {
                    var onlineValue = CreateOnlineValue(dataPoint);
                    if (onlineValue != null)
                    {
                        onlineValues.Add(onlineValue);
                    }
                    else
                    {
                        errorConversionIndizes.Add(index);
                    }

                    index++;
                }

                try
                {
                    // The same OnlineValue objects handed to GetValues are the ones returned below
                    // as the read values.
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

                // Inserting in ascending order puts each null back at its request position: with
                // four points where points 1 and 3 fail, [v0,v2] becomes [v0,null,v2] and then
                // [v0,null,v2,null].
                errorConversionIndizes.ForEach(a => onlineValues.Insert(a, null));
                return CreateSucceededReadValuesResult(onlineValues);
            }
        }

        /// <summary>
        /// A null request throws; every other problem is returned as an unsuccessful result, and
        /// the driver's result is copied with only ErrorMessage and IsSucceeded carried over.
        /// </summary>
        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            lock (this)
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                if (m_OnlineAccess == null)
                {
                    return AdapterUtilities.GetErrorResult("OnlineAccess not set");
                }

                var onlineValues = CreateOnlineValues(request.DataPointValues);
                if (onlineValues == null)
                {
                    return AdapterUtilities.GetErrorResult("Can't create online values");
                }

                try
                {
                    var operationResult = m_OnlineAccess.SetValues(onlineValues).ToEndPointOperationResult();
                    if (!operationResult.IsSucceeded)
                    {
                        Trace.WriteLine("Error: " + GetType().Name + " error while setting values");
                    }
                    return new EndPointOperationResult
                    {
                        ErrorMessage = operationResult.ErrorMessage,
                        IsSucceeded = operationResult.IsSucceeded,
                    };
                }
                catch (Exception ex)
                {
                    return new EndPointOperationResult
                    {
                        ErrorMessage = ex.Message,
                        IsSucceeded = false,
                    };
                }
            }
        }

        /// <summary>
        /// A value counts as boolean if its extended value is a bool, its description marks it as a
        /// bit, or its data type is "BOOL" in any letter case.
        /// </summary>
        protected virtual bool IsBooleanValue(IOnlineValue onlineValue)
        {
            return
                onlineValue.ExtendedValue is bool ||
                onlineValue.Description.IsBit ||
                string.Compare(onlineValue.Description.DataType, "BOOL", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Booleans come out as "1" only when Value equals 1, so Value 2 gives "0"; other values
        /// use invariant formatting, so 3.5 becomes "3.5" and never "3,5".
        /// </summary>
        protected virtual string GetValueAsInvariantString(IOnlineValue onlineValue)
        {
            return IsBooleanValue(onlineValue)
                ? (onlineValue.Value == 1 ? "1" : "0")
                : Convert.ToString(onlineValue.ExtendedValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Names match case-insensitively and the first match wins among duplicates. An empty name,
        /// a null list, a missing parameter or an empty value all give defaultValue. For example,
        /// "Timeout"="250" read as int returns 250, while a value that cannot be parsed throws from
        /// Enum.Parse or Convert.ChangeType.
        /// </summary>
        public static T GetParameter<T>(IEnumerable<OnlineNamedParameter> parameters, string parameterName, T defaultValue)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return defaultValue;
            }

            if (parameters == null)
            {
                return defaultValue;
            }

            var parameter = parameters.FirstOrDefault(a => a.Name.ToLowerInvariant() == parameterName.ToLowerInvariant());
            if (parameter != null)
            {
                string valueAsString = parameter.Value;
                if (string.IsNullOrEmpty(valueAsString))
                {
                    return defaultValue;
                }

                if (typeof(T).IsEnum)
                {
                    // Enum.Parse without ignoreCase accepts member names in their exact case or
                    // numeric strings.
                    return (T)Enum.Parse(typeof(T), valueAsString);
                }

                return (T)Convert.ChangeType(valueAsString, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads the parameters stored by Initialize; before Initialize the list is null, so
        /// defaultValue is returned.
        /// </summary>
        protected T GetParameter<T>(string parameterName, T defaultValue)
        {
            return GetParameter(m_Parameters, parameterName, defaultValue);
        }

        /// <summary>
        /// Error results built from a message carry error id 0.
        /// </summary>
        private static OnlineValuesResult CreateErrorReadValuesResult(string errorMessage)
        {
            return new OnlineValuesResult(
                new OnlineOperationResult(errorMessage, 0),
                null);
        }

        private static OnlineValuesResult CreateErrorReadValuesResult(OnlineOperationResult result)
        {
            return new OnlineValuesResult(result, null);
        }

        /// <summary>
        /// A null list gives a succeeded result with null Values rather than an empty array.
        /// </summary>
        private OnlineValuesResult CreateSucceededReadValuesResult(IEnumerable<OnlineValue> onlineValues)
        {
            return onlineValues == null ? 
                new OnlineValuesResult(OnlineOperationResult.Succeeded, null) :
                new OnlineValuesResult(OnlineOperationResult.Succeeded, onlineValues.ToArray());
        }

        /// <summary>
        /// Checks run in a fixed order: a null slot gives ProfileNotFound; bad quality gives Hard
        /// with the quality's message; a missing extended value gives Hard; a formatting exception
        /// gives Hard "Conversion error"; only a value that passes all of them is Good with its
        /// invariant string.
        /// </summary>
        public DataPointValueResult CreateDataPointValueResult(IOnlineValue onlineValue)
        {
            if (onlineValue == null)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.ProfileNotFound,
                    Value = null,
                    ErrorMessage = "Online value not found"
                };
            }

            if (!onlineValue.Quality.IsGood)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Hard,
                    ErrorMessage = onlineValue.Quality.ErrorMessage,
                    Value = null
                };
            }

            if (onlineValue.ExtendedValue == null)
            {
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Hard,
                    ErrorMessage = "Unknown error",
                    Value = null
                };
            }

            string valueAsString;
            try 
            {
                valueAsString = GetValueAsInvariantString(onlineValue);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                return new DataPointValueResult
                {
                    AccessState = DataPointAccessState.Hard,
                    ErrorMessage = "Conversion error",
                    Value = null
                };
            }
            return new DataPointValueResult
            {
                Value = valueAsString,
                AccessState = DataPointAccessState.Good
            };
        }
    }
}
