/*
 * Reads data points as single-column tables through an AccessAdapterBase. Each requested point is
 * given a "TablePreferred"=True parameter and read with ReadValuesNative. Each value is then
 * compared with a per-address cache whose counter goes up whenever the value changes, and the
 * counter is returned as the modification id. A table is built only when that id differs from the
 * one the client sent. An integer becomes rows of its set bit positions, and an array becomes one
 * row per element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TalbeTor.HmiScreen.Online.Communication;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Makes use of EndPointAccess and enables it to access 
    /// data as DataTables
    /// </summary>
    /// <remarks>
    /// This class is thread safe
    /// </remarks>
    public class DataTableAccess : IDataTableEndPointAccess
    {
        /// <summary>
        /// Cache about data point values, used to verify changes
        /// </summary>
        private class DataPointValueCache
        {
            /// <summary>
            /// Key of this cache entry in the owner's dictionary; never null.
            /// </summary>
            public string DataPointAddress { get; private set; }

            /// <summary>
            /// Starts at 0; the first non-null value raises it to 1, while a null first value
            /// leaves it at 0.
            /// </summary>
            private long m_ModificationId;
            private object m_CachedValue;

            public DataPointValueCache(string dataPointAddress)
            {
                if (dataPointAddress == null)
                {
                    throw new ArgumentNullException(nameof(dataPointAddress));
                }

                DataPointAddress = dataPointAddress;
            }

            /// <summary>
            /// Compares new value with cached value, increases modification 
            /// id when needed
            /// </summary>
            /// <param name="newValue">The new value</param>
            /// <returns>The current modification id</returns>
            public long UpdateValue(object newValue)
            {
                // Each cache entry locks itself, so updates to one address are serialized.
                lock (this)
                {
                    bool touched = false;
                    // Any switch between null and non-null counts as a change.
                    if ((newValue == null && m_CachedValue != null) ||
                        (newValue != null && m_CachedValue == null))
                    {
                        touched = true;
                    }
                    else if (newValue != null && newValue.GetType().IsPrimitive)
                    {
                        // Primitives compare by Equals; the caller here passes numbers as boxed
                        // long, so 5L against a cached 5L is unchanged.
                        if (!newValue.Equals(m_CachedValue))
                        {
                            touched = true;
                        }
                    }
                    else
                    {
                        // Besides primitives, only arrays are compared, element by element; the
                        // caller here only ever passes a long or an array.
                        if (newValue != null && m_CachedValue != null &&
                            newValue.GetType().IsArray && m_CachedValue.GetType().IsArray)
                        {
                            try 
                            {
                                var arr1 = (Array)newValue;
                                var arr2 = (Array)m_CachedValue;
                                if (arr1.Length != arr2.Length)
                                {
                                    touched = true;
                                }
                                else
                                {
                                    for (int i = 0; i < arr1.Length; ++i)
                                    {
                                        var item1 = arr1.GetValue(i);
                                        var item2 = arr2.GetValue(i);
                                        // A null element on either side counts as a change, even
                                        // when both sides are null at that position.
                                        if ((item1 == null || item2 == null) || !(item1.Equals(item2)))
                                        {
                                            touched = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while comparing counts as a change, so the client is
                                // sent the data again.
                                touched = true;
                            }
                        }
                    }

                    if (touched)
                    {
                        m_CachedValue = newValue;
                        m_ModificationId++;
                    }

                    return m_ModificationId;
                }
            }
        }

        /// <summary>
        /// All reads go through this adapter's ReadValuesNative, which shares the adapter's lock
        /// and driver.
        /// </summary>
        private readonly AccessAdapterBase m_SimpleValueAccess;
        /// <summary>
        /// One cache per data point address; entries are added on first sight and never removed,
        /// and access is guarded by locking the dictionary.
        /// </summary>
        private readonly Dictionary<string, DataPointValueCache> m_DataPointValues;

        public DataTableAccess(AccessAdapterBase endPointAccess)
        {
            if (endPointAccess == null)
            {
                throw new ArgumentNullException(nameof(endPointAccess));
            }

            m_SimpleValueAccess = endPointAccess;
            m_DataPointValues = new Dictionary<string, DataPointValueCache>();
        }

        /// <summary>
        /// A null request throws; a null native result gives success with no tables, and a failed
        /// read returns only the error result with no Values.
        /// </summary>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var simpleRequest = new EndPointReadValuesRequest
            {
                LanguageId = request.LanguageId,
                DataPoints = request.DataPoints.Select(a => CreateEndPointDataPoint(a)).ToArray ()
            };

            var result = m_SimpleValueAccess.ReadValuesNative(simpleRequest);
            if (result == null)
            {
                return new EndPointReadDataTablesResult
                {
                    Result = AdapterUtilities.GetSucceededResult(),
                    Values = new EndPointDataTableValueResult[0]
                };
            }

            if (!result.Result.IsSucceeded)
            {
                return new EndPointReadDataTablesResult
                {
                    Result = result.Result.ToEndPointOperationResult(),
                };
            }

            // Sized by the request, and results are read by index, which works because
            // ReadValuesNative puts null slots back so value i belongs to request point i.
            var tableResults = new EndPointDataTableValueResult[request.DataPoints.Length];
            for (int i = 0; i < result.Values.Length; ++i)
            {
                var requestDataPoint = request.DataPoints[i];
                var onlineValue = result.Values[i];
                // The client's LastModificationId decides whether this point's table is sent
                // again.
                var tableResult = GetEndPointDataTableValueResult(requestDataPoint.DataPointAddress, onlineValue, requestDataPoint.LastModificationId);
                tableResults[i] = tableResult;

            }

            return new EndPointReadDataTablesResult
            {
                Result = AdapterUtilities.GetSucceededResult(),
                Values = tableResults
            };
        }

        /// <summary>
        /// Copies only the address plus the parameters with "TablePreferred" added.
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
        /// Finds or creates the cache for the address and updates it while holding the dictionary
        /// lock, returning the resulting counter.
        /// </summary>
        private long SetDataPointValue(string dataPointAddress, object newValue)
        {
            lock (m_DataPointValues)
            {
                DataPointValueCache valueCache;
                if (!m_DataPointValues.TryGetValue(dataPointAddress, out valueCache))
                {
                    valueCache = new DataPointValueCache(dataPointAddress);
                    m_DataPointValues.Add(dataPointAddress, valueCache);
                }
                return valueCache.UpdateValue(newValue);
            }
        }

        /// <summary>
        /// A null slot gives ProfileNotFound; a value that is neither integer-convertible nor an
        /// array gives Hard; both keep a null id, Unchanged and no table. For a Good value with a
        /// client id of null, the first read sets the counter to 1 and returns "1", Changed and a
        /// table. A repeat read where the client sends "1" with the same value returns "1",
        /// Unchanged and no table. A new value raises the id to "2" and returns Changed.
        /// </summary>
        protected virtual EndPointDataTableValueResult GetEndPointDataTableValueResult(
            string dataPointAddress,
            OnlineValue onlineValue,
            string clientLastModificationId)
        {
            var dataPointAccessState = DataPointAccessState.Hard;
            string modificationId = null;
            EndPointDataTable dataTable = null;
            EndPointDataTableModificationType modificationType = EndPointDataTableModificationType.Unchanged;

            if (onlineValue == null)
            {
                dataPointAccessState = DataPointAccessState.ProfileNotFound;
            }
            else
            {
                dataPointAccessState = DataPointAccessState.Good;
            }

            if (onlineValue != null && dataPointAccessState == DataPointAccessState.Good)
            {
                var number = TryGetNumber(onlineValue);
                if (onlineValue.ExtendedValue == null ||
                    (!number.HasValue &&
                     !onlineValue.ExtendedValue.GetType().IsArray))
                {
                    // A string such as "5" ends up here: TryGetNumber rejects it as IEnumerable,
                    // and a string is not an array.
                    dataPointAccessState = DataPointAccessState.Hard;
                }

                if (dataPointAccessState == DataPointAccessState.Good)
                {
                    // Numbers are cached as boxed long so the cache compares them as primitives;
                    // arrays are cached as the array itself.
                    var newModificationId = SetDataPointValue(dataPointAddress, number.HasValue ? (object)number : onlineValue.ExtendedValue);
                    modificationId = newModificationId.ToString(CultureInfo.InvariantCulture);

                    if (modificationId != clientLastModificationId)
                    {
                        modificationType = EndPointDataTableModificationType.Changed;
                        dataTable = number.HasValue ?
                            GetDataTableFromNumber(number.Value) : GetDataTableFromArray((Array)onlineValue.ExtendedValue);
                    }
                }
            }

            return new EndPointDataTableValueResult
            {
                AccessState = dataPointAccessState,
                ModificationId = modificationId,
                ModificationType = modificationType,
                DataTable = dataTable,
            };
        }

        /// <summary>
        /// Override to change how array elements are formatted; the default uses invariant culture.
        /// </summary>
        protected virtual string GetArrayElementAsInvariantString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null for a missing value, anything enumerable (strings and arrays), or a value
        /// Convert cannot turn into long. A bool becomes 0 or 1, a double rounds to the nearest
        /// value with ties to even (3.7 gives 4, 2.5 gives 2), and an overflow returns null.
        /// </summary>
        private long? TryGetNumber(OnlineValue simpleValue)
        {
            if (simpleValue == null || simpleValue.ExtendedValue == null)
            {
                return null;
            }

            if (simpleValue.ExtendedValue is IEnumerable)
            {
                return null;
            }

            try
            {
                return (long)Convert.ChangeType(simpleValue.ExtendedValue, typeof(long), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // ignore
            }

            return null;
        }
        /// <summary>
        /// Produces one row per set bit, holding its position: on a little-endian machine 5 gives
        /// rows "0" and "2", 0 gives no rows, and -1 gives 64 rows.
        /// </summary>
        private EndPointDataTable GetDataTableFromNumber(long number)
        {
            bool[] bits = new BitArray(BitConverter.GetBytes(number)).Cast<bool>().ToArray();
            var itemList = new List<string>();
            for (int i = 0; i < bits.Length; ++i)
            {
                if (bits[i])
                {
                    itemList.Add(i.ToString(CultureInfo.InvariantCulture));
                }
            }

            return new EndPointDataTable
            {
                Rows = itemList.Select(a => new EndPointDataTableRow
                { 
                    Items = new string[] { a }
                }).ToArray()
            };
        }

        /// <summary>
        /// Multidimensional arrays are walked element by element in enumeration order into a flat
        /// list of rows; any exception gives a null table while the result is still marked Changed.
        /// </summary>
        private EndPointDataTable GetDataTableFromArray(Array array)
        {
            try
            {
                var itemList = new List<string>();
                foreach (var item in array)
                {
                    var itemAsString = GetArrayElementAsInvariantString(item);
                    itemList.Add(itemAsString);
                }

                return new EndPointDataTable
                {
                    Rows = itemList.Select(a => new EndPointDataTableRow
                    {
                        Items = new string[] { a }
                    }).ToArray()
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new array so the caller's parameters stay unmodified; "TablePreferred" is
        /// appended even if the caller already supplied it.
        /// </summary>
        private static NamedValueParameter[] AddTablePreferredParameter(NamedValueParameter[] namedValueParametersArray)
        {
            List<NamedValueParameter> namedValueParametersList;
            if (namedValueParametersArray != null)
            {
                namedValueParametersList = new List<NamedValueParameter>(namedValueParametersArray);
            }
            else
            {
                namedValueParametersList = new List<NamedValueParameter>();
            }

            namedValueParametersList.Add(new NamedValueParameter
            {
                Name = "TablePreferred",
                Value = "True"
            });

            return namedValueParametersList.ToArray();
        }
    }
}
