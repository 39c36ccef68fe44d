/*
 * Turns raw endpoint reads into single-column data tables. ReadDataTables adds a TablePreferred
 * parameter to each requested point and reads all of them in one call through the
 * AccessAdapterBase. It then maps each returned OnlineValue by index to a result. A whole-number
 * value becomes a table listing the positions of its set bits, and an array becomes one row per
 * element. A per-address cache kept for the life of the instance gives each distinct value a
 * rising modification id, so a caller that sends back the id it last saw gets no table until the
 * value changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// <para>
    /// Implementation of IDataTableEndPointAccess. This is the main class when it comes to accessing data tables from an endpoint adpater.
    /// </para>
    /// </summary>
    public class DataTableAccess : IDataTableEndPointAccess
    {
        private readonly AccessAdapterBase m_SimpleValueAccess;
        /// <summary>
        /// One cache entry per data point address, created on first read and never removed, so
        /// modification ids keep counting across calls to ReadDataTables.
        /// </summary>
        private readonly Dictionary<string, DataPointValueCache> m_DataPointValues;


        /// <summary>
        /// <para>
        /// Constructor.
        /// </para>
        /// </summary>
        /// <param name="endPointAccess">The reference to the AccessAdapterBase object used to communicate with the end point.</param>
        public DataTableAccess(AccessAdapterBase endPointAccess)
        {
            if (endPointAccess == null)
            {
                throw new ArgumentNullException("endPointAccess");
            }

            m_SimpleValueAccess = endPointAccess;
            m_DataPointValues = new Dictionary<string, DataPointValueCache>();
        }


        /// <summary>
        /// <para>
        /// Read the values of the given data points and deliver them converted to data tables for display.
        /// </para>
        /// </summary>
        /// <param name="request">Request containing the data points with parameters.</param>
        /// <returns>The request result containing all data tables; same order and count as the requested data points.</returns>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Each requested point is copied with its parameters plus TablePreferred, and the
            // native request keeps the request's order, which the index loop below relies on.
            var nativeRequest = new EndPointReadValuesRequest
            {
                LanguageId = request.LanguageId,
                DataPoints = request.DataPoints.Select(a => CreateEndPointDataPoint(a)).ToArray()
            };

            AccessAdapterBase.OnlineValuesResult innerResult = m_SimpleValueAccess.ReadValuesNative(nativeRequest);

            // On a failed read only the converted operation result is returned, and Values stays
            // unset.
            if (!innerResult.Result.IsSucceeded)
            {
                return new EndPointReadDataTablesResult
                {
                    Result = AdapterUtilities.ToEndPointOperationResult(innerResult.Result)
                };
            }

            // Sized by the requested points; slot i is filled from the i-th returned value.
            var resultValues = new EndPointDataTableValueResult[request.DataPoints.Length];

            for (int i = 0; i < innerResult.Values.Length; i++)
            {
                EndPointDataTableDataPoint requestPoint = request.DataPoints[i];
                OnlineValue onlineValue = innerResult.Values[i];

                // Passing the caller's last known id lets an unchanged value come back without a
                // table.
                EndPointDataTableValueResult result = GetEndPointDataTableValueResult(requestPoint.DataPointAddress, onlineValue,
                                                                                      requestPoint.LastModificationId);
                resultValues[i] = result;
            }

            return new EndPointReadDataTablesResult
            {
                Result = AdapterUtilities.GetSucceededResult(),
                Values = resultValues
            };
        }


        /// <summary>
        /// <para>
        /// Gets the communication result of the given data point as EndPointDataTableValueResult.
        /// </para>
        /// </summary>
        /// <param name="dataPointAddress">The data point address.</param>
        /// <param name="onlineValue">The result of the communication.</param>
        /// <param name="clientLastModificationId">The modification id the caller already knows (may be null or WhiteSpace).</param>
        protected virtual EndPointDataTableValueResult GetEndPointDataTableValueResult(string dataPointAddress,
                                                                                       OnlineValue onlineValue,
                                                                                       string clientLastModificationId)
        {
            EndPointDataTable dataTableResult = null;

            DataPointAccessState accessState = DataPointAccessState.Error;

            string modificationId = null;
            EndPointDataTableModificationType modificationType = EndPointDataTableModificationType.NoModifications;

            // A missing value ends as an Error result with no id and no table.
            if (onlineValue != null)
                accessState = DataPointAccessState.Valid;
            else
                accessState = DataPointAccessState.Error;



            if (onlineValue != null && accessState == DataPointAccessState.Valid)
            {
                // Is it a number?
                long? number = TryGetNumber(onlineValue);

                // Only a value convertible to long or an array is usable. A string is neither,
                // because TryGetNumber rejects every IEnumerable and a string is not an array, so
                // it ends as Error.
                if (onlineValue.ExtendedValue == null || (!number.HasValue && !onlineValue.ExtendedValue.GetType().IsArray))
                {
                    accessState = DataPointAccessState.Error;
                }

                if (accessState == DataPointAccessState.Valid)
                {
                    // The number goes in as a boxed long, so the cache compares it as a primitive,
                    // while an array goes in as it is. The id comes back as invariant text; for
                    // example, the first usable value for an address gives "1".
                    modificationId = SetDataPointValue(dataPointAddress, number.HasValue ? number : onlineValue.ExtendedValue)
                        .ToString(CultureInfo.InvariantCulture);

                    // If the id matches the client's, the value has not changed since the client
                    // last read it, so the result keeps NoModifications and a null table. A null
                    // or different client id gets the whole table as Reset.
                    if (modificationId != clientLastModificationId)
                    {
                        modificationType = EndPointDataTableModificationType.Reset;
                        // If converting an array fails, GetDataTableFromArray returns null, so the
                        // result is Reset with a null table.
                        dataTableResult = number.HasValue ? GetDataTableFromNumber(number.Value) 
                                                          : GetDataTableFromArray((Array)onlineValue.ExtendedValue);
                    }
                }
            }

            return new EndPointDataTableValueResult()
            {
                AccessState = accessState,
                ModificationId = modificationId,
                ModificationType = modificationType,
                DataTable = dataTableResult
            };
        }


        /// <summary>
        /// Returns an element of an array as a string using the invariant culture format provider.
        /// </summary>
        /// <param name="value">An array element.</param>
        /// <returns>The value as string using the invariant format provider.</returns>

        protected virtual string GetArrayElementAsInvariantString(object value)
        {
            // Overridable per-element formatting. The invariant culture keeps 1.5 as "1.5"
            // whatever the machine culture, and a null element gives an empty string.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }



        /// <summary>
        /// Converts a scalar value to long. It returns null when there is no value, when the value
        /// is enumerable (this includes strings and arrays), or when the conversion throws.
        /// Convert.ChangeType rounds fractional values to the nearest even whole number, e.g. 2.5
        /// to 2 and 3.5 to 4, and turns true into 1.
        /// </summary>
        private long? TryGetNumber(OnlineValue simpleValue)
        {
            if (simpleValue == null || simpleValue.ExtendedValue == null)
                return null;

            if (simpleValue.ExtendedValue is IEnumerable)
                return null;
            
            try
            {
                return (long)Convert.ChangeType(simpleValue.ExtendedValue, typeof(long), CultureInfo.InvariantCulture);
            }
	        catch (Exception e)
	        {
            }

            return null;
        }


        /// <summary>
        /// Lists the positions of the set bits, one row each. BitConverter gives the 8 bytes in
        /// machine byte order, so on a little-endian machine position i is bit i of the number. For
        /// example, 5 gives rows "0" and "2", 0 gives an empty table, and -1 gives the 64 rows "0"
        /// to "63".
        /// </summary>
        private EndPointDataTable GetDataTableFromNumber(long number)
        {
            bool[] bits = new BitArray(BitConverter.GetBytes(number)).Cast<bool>().ToArray();
            List<string> strings = new List<string>();

            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                    strings.Add(i.ToString(CultureInfo.InvariantCulture));
            }

            return new EndPointDataTable
            {
                Rows = strings.Select(a => new EndPointDataTableRow
                {
                    Items = new[] { a }
                }).ToArray()
            };
        }


        /// <summary>
        /// Makes one single-item row per element, in enumeration order; for a multi-dimensional
        /// array that covers every element with the last index changing fastest. If formatting any
        /// element throws, null is returned instead of a table.
        /// </summary>
        private EndPointDataTable GetDataTableFromArray(Array array)
        {
            try
            {
                List<string> strings = new List<string>();

                foreach (object element in array)
                {
                    string s = GetArrayElementAsInvariantString(element);
                    strings.Add(s);
                }

                return new EndPointDataTable()
                {
                    Rows = strings.Select(a => new EndPointDataTableRow
                    {
                        Items = new[] { a }
                    }).ToArray()
                };
            }
            catch (Exception e)
            {
                return null;
            }
        }



        /// <summary>
        /// Static mapping used by ReadDataTables; the address is copied unchanged.
        /// </summary>
        private static EndPointDataPoint CreateEndPointDataPoint(EndPointDataTableDataPoint a)
        {
            return new EndPointDataPoint
            {
                DataPointAddress = a.DataPointAddress,
                Parameters = AddTablePreferredParameter(a.Parameters)
            };
        }


        /// <summary>
        /// Gets or creates the cache entry for the address under the dictionary lock and returns
        /// its modification id after the update, so concurrent reads of the same address share one
        /// entry.
        /// </summary>
        private long SetDataPointValue(string dataPointAddress, object newValue)
        {
            lock (m_DataPointValues)
            {
                DataPointValueCache cache;

                if ( ! m_DataPointValues.TryGetValue(dataPointAddress, out cache))
                {
                    // create new cache entry
                    cache = new DataPointValueCache(dataPointAddress);
                    m_DataPointValues.Add(dataPointAddress, cache);
                }

                return cache.UpdateValue(newValue);
            }
        }


        /// <summary>
        /// Returns a new array: the given parameters, if any, followed by TablePreferred = "True",
        /// leaving the caller's array unchanged. A null input gives an array holding just that
        /// parameter. The parameter is appended even if one with that name is already present.
        /// </summary>
        private static NamedValueParameter[] AddTablePreferredParameter(NamedValueParameter[] namedValueParametersArray)
        {
            List<NamedValueParameter> parameters;

            if (namedValueParametersArray != null)
            {
                parameters = new List<NamedValueParameter>(namedValueParametersArray);
            }
            else
            {
                parameters = new List<NamedValueParameter>();
            }

            parameters.Add(new NamedValueParameter
            {
                Name = "TablePreferred",
                Value = "True"
            });

            return parameters.ToArray();
        }



        /// <summary>
        /// Holds the last value seen for one address and a counter that rises by one on each
        /// change, starting from 0 before the first value.
        /// </summary>
        private class DataPointValueCache
        {
            private long m_ModificationId;
            private object m_CachedValue;


            public DataPointValueCache(string dataPointAddress)
            {
                if (dataPointAddress == null)
                {
                    throw new ArgumentNullException("dataPointAddress");
                }

                DataPointAddress = dataPointAddress;
            }


            public string DataPointAddress { get; private set; }


            /// <summary>
            /// Compares the new value with the cached one and, only when they differ, stores it and
            /// increments the id; it returns the current id either way. For example, the values 5,
            /// 5, 7 give ids 1, 1, 2.
            /// </summary>
            public long UpdateValue(object newValue)
            {
                lock (this)
                {
                    bool isChanged = false;

                    // Dispatcher for object comparison
                    // First value is null
                    if ((newValue == null && m_CachedValue != null) || 
                        (newValue != null && m_CachedValue == null))
                    {
                        // Going from no cached value to a value, or from a value to none, counts
                        // as a change.
                        isChanged = true;
                    }
                    // Primitive types implement Equals()
                    else if (newValue != null && newValue.GetType().IsPrimitive)
                    {
                        // Nice clean primitives, so easy they all implement Equals()!
                        if ( ! newValue.Equals(m_CachedValue))
                            isChanged = true;
                    }
                    // Arrays are ugly
                    else if (newValue != null &&
                             m_CachedValue != null &&
                             newValue.GetType().IsArray && 
                             m_CachedValue.GetType().IsArray)
                    {
                        try
                        {
                            Array newArray = (Array)newValue;
                            Array cachedArray = (Array)m_CachedValue;

                            // OK, let's do this the naiive way at first

                            if (newArray.Length != cachedArray.Length)
                                isChanged = true;
                            else
                            {
                                // Compares element by element with Array.GetValue, stopping at the
                                // first difference. A null element on either side counts as a
                                // change even when both are null. GetValue(i) needs a
                                // one-dimensional array; for any other array it throws, and the
                                // catch below treats that as a change.
                                for (int i = 0; i < newArray.Length; i++)
                                {
                                    object newValue2 = newArray.GetValue(i);
                                    object cachedValue2 = cachedArray.GetValue(i);

                                    if (newValue2 == null || cachedValue2 == null || !newValue2.Equals(cachedValue2))
                                    {
                                        isChanged = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // you can never be sure with arrays ... cast them! E.g. byte[] is not compatib with int[]
                            isChanged = true;
                        }
                    }

                    // Case OK ... now update caches if value changed
                    if (isChanged)
                    {
                        // The reference passed in is stored as it is, so for an array the cache
                        // holds the caller's array object.
                        m_CachedValue = newValue;
                        m_ModificationId = m_ModificationId + 1;
                    }

                    return m_ModificationId;
                }
            }
        }
    }
}
