/*
 * Reads data points through a wrapped access adapter and returns each value as a one-column table,
 * sending the table only when the value has changed since the client last saw it. ReadDataTables
 * adds a "TablePreferred" parameter to every data point, reads them all in one batch with
 * ReadValuesNative, then hands each value to GetEndPointDataTableValueResult. A whole number
 * becomes one row per set bit, and an array becomes one row per element. Change detection uses a
 * per-address DataPointValueCache kept in a dictionary that lives as long as the instance, so a
 * modification id stays comparable across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Cached values and modification ids last only as long as this instance, so a new instance
    /// starts every address again at id 0.
    /// </summary>
    public class DataTableAccess : IDataTableEndPointAccess
    {
        #region Private fields

        /// <summary>
        /// Adapter that performs the actual batch read; the constructor rejects null, so it is
        /// never null afterwards.
        /// </summary>
        private readonly AccessAdapterBase m_SimpleValueAccess;
        /// <summary>
        /// One cache per distinct data point address string, created on first read and never
        /// removed; access is serialized by locking this dictionary in SetDataPointValue.
        /// </summary>
        readonly Dictionary<string, DataPointValueCache> m_DataPointValues;

        #endregion

        #region Constructors

        public DataTableAccess(AccessAdapterBase endPointAccess)
        {
            if (endPointAccess == null)
            {
                throw new ArgumentNullException(nameof(endPointAccess));
            }

            m_SimpleValueAccess = endPointAccess;
            m_DataPointValues = new Dictionary<string, DataPointValueCache>();
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// Reads the data tables
        /// </summary>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Create a simple EndPointReadValuesRequest
            EndPointReadValuesRequest endPointReadValuesRequest = new EndPointReadValuesRequest
            {
                LanguageId = request.LanguageId,
                DataPoints = request.DataPoints
                .Select(a => CreateEndPointDataPoint(a))
                .ToArray()
            };

            // Read the simple data
            AccessAdapterBase.OnlineValuesResult onlineValuesresult = m_SimpleValueAccess.ReadValuesNative(endPointReadValuesRequest);
            // A failed batch read returns only the converted failure result and no Values array,
            // so callers never get partial tables.
            if (!onlineValuesresult.Result.IsSucceeded)
            {
                return new EndPointReadDataTablesResult { Result = AdapterUtilities.ToEndPointOperationResult(onlineValuesresult.Result) };
            }

            // Convert the simple data points to data table data points and return it
            EndPointDataTableValueResult[] endPointDataTableValueResultArray = new EndPointDataTableValueResult[request.DataPoints.Length];
            // Results are matched to requests by position: value i belongs to
            // request.DataPoints[i] and goes into slot i.
            for (int index = 0; index < onlineValuesresult.Values.Length; index++)
            {
                EndPointDataTableDataPoint dataPoint = request.DataPoints[index];
                TalbeTor.HmiScreen.Online.Communication.OnlineValue onlineValue = onlineValuesresult.Values[index];
                // The client's last seen modification id is passed on so an unchanged value can be
                // answered without a table.
                EndPointDataTableValueResult endPointDataTableValueResult = GetEndPointDataTableValueResult(dataPoint.DataPointAddress, onlineValue, dataPoint.LastModificationId);
                endPointDataTableValueResultArray[index] = endPointDataTableValueResult;
            }

            return new EndPointReadDataTablesResult
            {
                Result = AdapterUtilities.GetSucceededResult(),
                Values = endPointDataTableValueResultArray
            };
        }

        /// <summary>
        /// Null values give NotAvailable, and values that are neither convertible to a number nor
        /// an array give ConfigurationError. Otherwise the value is stored in the address cache,
        /// and a table is built only when the cache's modification id differs from the client's id.
        /// </summary>
        protected virtual EndPointDataTableValueResult GetEndPointDataTableValueResult(string dataPointAddress, TalbeTor.HmiScreen.Online.Communication.OnlineValue onlineValue, string clientLastModificationId)
        {
            DataPointAccessState accessState = DataPointAccessState.Failure;
            string modificationId = null;
            EndPointDataTable dataTable = null;
            EndPointDataTableModificationType modificationType = EndPointDataTableModificationType.None;

            if (onlineValue != null)
            {
                accessState = DataPointAccessState.Succeeded;
            }
            else
            {
                accessState = DataPointAccessState.NotAvailable;
            }

            if (onlineValue != null && accessState == DataPointAccessState.Succeeded)
            {
                // Numbers take priority: an int, bool or double becomes a long here, and only
                // non-convertible values fall through to the array check below.
                long? number = TryGetNumber(onlineValue);

                // A string such as "5" fails this check: TryGetNumber returns null for any
                // IEnumerable, and a string is not an array, so it ends up as ConfigurationError
                // rather than a number.
                if (onlineValue.ExtendedValue == null || (!number.HasValue && !onlineValue.ExtendedValue.GetType().IsArray))
                {
                    accessState = DataPointAccessState.ConfigurationError;
                }

                if (accessState == DataPointAccessState.Succeeded)
                {
                    // The boxed long, or the raw array, goes to the cache. For example, the first
                    // read of value 5 gives id "1", repeated reads of 5 keep "1", and a later read
                    // of 6 gives "2".
                    modificationId = SetDataPointValue(dataPointAddress, number.HasValue ? number : onlineValue.ExtendedValue).ToString(CultureInfo.InvariantCulture);
                    // When the ids match, the result still carries the current id but has
                    // ModificationType None and a null DataTable, telling the client to keep its
                    // copy.
                    if (modificationId != clientLastModificationId)
                    {
                        modificationType = EndPointDataTableModificationType.SetDataTable;
                        // GetDataTableFromArray can return null on a conversion error, so a
                        // SetDataTable result may still carry a null table.
                        dataTable = number.HasValue ? GetDataTableFromNumber(number.Value) : GetDataTableFromArray((Array)onlineValue.ExtendedValue);
                    }
                }
            }

            return new EndPointDataTableValueResult
            {
                AccessState = accessState,
                ModificationId = modificationId,
                ModificationType = modificationType,
                DataTable = dataTable
            };
        }

        /// <summary>
        /// Override hook for element formatting; the default is culture-independent, so 1.5 becomes
        /// "1.5" regardless of the thread culture, and a null element becomes an empty string.
        /// </summary>
        protected virtual string GetArrayElementAsInvariantString(object value)
        {
            // Try to use the simple InvariantCulture as formatter to produce the string.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns null for missing values, for any enumerable including strings and arrays, and
        /// for anything Convert.ChangeType cannot turn into a long. For example, true gives 1, a
        /// double 2.5 gives 2 under Convert's round-half-to-even rule, and an out-of-range double
        /// throws, is caught and gives null.
        /// </summary>
        private long? TryGetNumber(TalbeTor.HmiScreen.Online.Communication.OnlineValue simpleValue)
        {
            if (simpleValue == null || simpleValue.ExtendedValue == null)
            {
                return null;
            }
            else if (simpleValue.ExtendedValue is IEnumerable)
            {
                return null;
            }
            else
            {
                try
                {
                    return (long)Convert.ChangeType(simpleValue.ExtendedValue, typeof(long), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Produces one row per set bit, holding the bit index as text. For example, 5 (binary 101)
        /// gives rows "0" and "2", 0 gives no rows, and -1 gives all 64 rows "0" to "63".
        /// </summary>
        private EndPointDataTable GetDataTableFromNumber(long number)
        {
            // Convert number to array of bits
            bool[] bitArray = new BitArray(BitConverter.GetBytes(number)).Cast<bool>().ToArray();

            // Create rows for each bit containing the position index as string if it is set.
            List<string> dataList = new List<string>();
            for (int bitPosition = 0; bitPosition < bitArray.Length; bitPosition++)
            {
                if (bitArray[bitPosition])
                {
                    dataList.Add(bitPosition.ToString(CultureInfo.InvariantCulture));
                }
            }

            // Create the returned EndPointDataTable structure from the data row
            return new EndPointDataTable
            {
                Rows = dataList.Select(a =>
                {
                    return new EndPointDataTableRow
                    {
                        Items = new string[] { a }
                    };
                })
                .ToArray()
            };
        }

        /// <summary>
        /// Each element becomes one row in array order, formatted by the overridable
        /// GetArrayElementAsInvariantString; any exception during iteration or formatting gives
        /// null instead of a partial table.
        /// </summary>
        private EndPointDataTable GetDataTableFromArray(Array array)
        {
            try
            {
                List<string> dataList = new List<string>();
                foreach (var item in array)
                {
                    string dataRow = GetArrayElementAsInvariantString(item);
                    dataList.Add(dataRow);
                }

                // Create the returned EndPointDataTable structure from the data row
                return new EndPointDataTable
                {
                    Rows = dataList.Select(a =>
                    {
                        return new EndPointDataTableRow
                        {
                            Items = new string[] { a }
                        };
                    })
                    .ToArray()
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only the address and the extended parameter list; the request's
        /// LastModificationId is used later, not sent to the read.
        /// </summary>
        private static BrideVik.EndPointAccessAdapter.Interfaces.EndPointDataPoint CreateEndPointDataPoint(EndPointDataTableDataPoint a)
        {
            return new BrideVik.EndPointAccessAdapter.Interfaces.EndPointDataPoint
            {
                DataPointAddress = a.DataPointAddress,
                Parameters = AddTablePreferredParameter(a.Parameters)
            };
        }

        /// <summary>
        /// Finds or creates the cache for the address and returns its modification id after the
        /// update. Ids are counted separately per address, so equal ids on two addresses mean
        /// nothing together.
        /// </summary>
        private long SetDataPointValue(string dataPointAddress, object newValue)
        {
            lock (m_DataPointValues)
            {
                if (!m_DataPointValues.TryGetValue(dataPointAddress, out DataPointValueCache dataPointValue))
                {
                    dataPointValue = new DataPointValueCache(dataPointAddress);
                    m_DataPointValues.Add(dataPointAddress, dataPointValue);
                }

                return dataPointValue.UpdateValue(newValue);
            }
        }

        /// <summary>
        /// Adds the table preferred parameter to the parameter array
        /// </summary>
        private static NamedValueParameter[] AddTablePreferredParameter(NamedValueParameter[] namedValueParametersArray)
        {
            List<NamedValueParameter> items;
            if (namedValueParametersArray != null)
            {
                items = new List<NamedValueParameter>(namedValueParametersArray);
            }
            else
            {
                items = new List<NamedValueParameter>();
            }

            // The flag is appended to a copy every time, even if the caller already supplied one,
            // and the caller's array is left unchanged.
            items.Add(new NamedValueParameter() { Name = "TablePreferred", Value = "True" });
            return items.ToArray();
        }
        #endregion

        #region Private classes

        /// <summary>
        /// Holds the last value seen for one address and a counter that increases only when a new
        /// value differs from the stored one.
        /// </summary>
        private class DataPointValueCache
        {
            #region Private fields

            /// <summary>
            /// Starts at 0 with no cached value, so the first non-null value always moves the id to
            /// 1.
            /// </summary>
            private long m_ModificationId = 0;
            private object m_CachedValue = null;

            #endregion

            #region Constructors

            public DataPointValueCache(string dataPointAddress)
            {
                if (dataPointAddress == null)
                {
                    throw new ArgumentNullException(nameof(dataPointAddress));
                }

                DataPointAddress = dataPointAddress;
            }

            #endregion

            #region Public properties

            public string DataPointAddress { get; private set; }

            #endregion

            #region Public methods

            /// <summary>
            /// Compares the new value with the cached one and, when they differ, stores it and
            /// increments the id; the current id is returned either way. Primitives are compared
            /// with Equals (boxed 5L equals 5L), and two arrays are compared element by element.
            /// </summary>
            public long UpdateValue(object newValue)
            {
                lock (this)
                {
                    bool isValueDifferent = false;

                    // A change between null and non-null counts as a change, whereas null followed
                    // by null does not.
                    if ((newValue == null && m_CachedValue != null) ||
                        (newValue != null && m_CachedValue == null))
                    {
                        isValueDifferent = true;
                    }
                    else if (newValue != null && newValue.GetType().IsPrimitive)
                    {
                        // Check primitive types for difference

                        if (!newValue.Equals(m_CachedValue))
                        {
                            isValueDifferent = true;
                        }
                    }
                    else if (newValue != null && m_CachedValue != null && newValue.GetType().IsArray && m_CachedValue.GetType().IsArray)
                    {
                        // Check array types for difference

                        // Unfortunately we cannot compare two arrays directly using Equals(...) so we must compare the array items
                        try
                        {
                            // Arrays of different lengths count as changed straight away, without
                            // comparing their elements.
                            Array newValueArray = (Array)newValue;
                            Array cachedValueArray = (Array)m_CachedValue;
                            if (newValueArray.Length != cachedValueArray.Length)
                            {
                                isValueDifferent = true;
                            }
                            else
                            {

                                for (int index = 0; index < newValueArray.Length; index++)
                                {
                                    object newValueItemObject = newValueArray.GetValue(index);
                                    object cachedValueItemObject = cachedValueArray.GetValue(index);

                                    // A null element on either side counts as a change, even when
                                    // both elements are null.
                                    if (newValueItemObject == null || cachedValueItemObject == null || !newValueItemObject.Equals(cachedValueItemObject))
                                    {
                                        isValueDifferent = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while comparing is treated as a change, so the value is
                            // replaced and the id moves on.
                            isValueDifferent = true;
                        }
                    }

                    // The id is incremented only here, so an unchanged value returns the same id
                    // again.
                    if (isValueDifferent)
                    {
                        m_CachedValue = newValue;
                        m_ModificationId++;
                    }

                    return m_ModificationId;
                }
            }
            #endregion
        }
        #endregion
    }
}
