/*
 * Turns data table read requests into ordinary value reads on a wrapped adapter and reshapes each
 * returned value into a one-column table. Every requested point gets a TablePreferred parameter
 * appended, and all points are read in a single ReadValuesNative call. Each value then passes
 * through a per-address cache that raises a modification counter whenever the value differs from
 * the last one seen. A table is built only when that counter, as an invariant-culture string,
 * differs from the id the client sent. Integers become rows of set bit indexes, and arrays become
 * one row per element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.Base
{
    public class DataTableAccess : IDataTableEndPointAccess
    {
        /// <summary>
        /// The cache starts empty, so the first read of any address reports modification id "1".
        /// </summary>
        public DataTableAccess(AccessAdapterBase endPointAccess)
        {
            if (endPointAccess == null)
            {
                throw new ArgumentNullException(@"endPointAccess");
            }

            m_SimpleValueAccess = endPointAccess;
            m_DataPointValues = new Dictionary<string, DataPointValueCache>();
        }

        /// <summary>
        /// Read one or more DataTables (uses lastModificationId from request, also sets it in the result).
        /// </summary>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(@"request");
            }

            // Create simple value read request from data table read request which needs parameters
            EndPointReadValuesRequest endPointReadValuesRequest =
                new()
                {
                    LanguageId = request.LanguageId,
                    DataPoints = request.DataPoints.Select(static a => CreateEndPointDataPoint(a)).ToArray(),
                };

            // All points go out in one call; if it fails, the whole request fails with the
            // converted result and no per-point values.
            AccessAdapterBase.OnlineValuesResult onlineValuesResult = m_SimpleValueAccess.ReadValuesNative(endPointReadValuesRequest);
            if (!onlineValuesResult.Result.IsSucceeded)
            {
                return new EndPointReadDataTablesResult { Result = AdapterUtilities.ToEndPointOperationResult(onlineValuesResult.Result) };
            }

            // Create end point DataTable read results
            EndPointDataTableValueResult[] resultDataTableResults = new EndPointDataTableValueResult[request.DataPoints.Length];
            for (int i = 0; i < onlineValuesResult.Values.Length; i++)
            {
                EndPointDataTableDataPoint requestDataTablePoint = request.DataPoints[i];
                OnlineValue onlineValue = onlineValuesResult.Values[i];
                EndPointDataTableValueResult valueResult = GetEndPointDataTableValueResult(requestDataTablePoint.DataPointAddress, onlineValue, requestDataTablePoint.LastModificationId);
                resultDataTableResults[i] = valueResult;
            }

            return new EndPointReadDataTablesResult
            {
                Result = AdapterUtilities.GetSucceededResult(),
                Values = resultDataTableResults,
            };
        }

        /// <summary>
        /// Called per data point in a read data tables request.
        /// Writes a new value and checks modification id.
        /// Tries to convert the simple value to a table if changed and client does not have provided this id before.
        /// </summary>
        protected virtual EndPointDataTableValueResult GetEndPointDataTableValueResult(string dataPointAddress, OnlineValue onlineValue, string clientLastModificationId)
        {
            DataPointAccessState accessState = DataPointAccessState.FailedTypeNotSupported;
            string modificationId = null;

            EndPointDataTable endPointDataTable = null;
            EndPointDataTableModificationType modificationType = EndPointDataTableModificationType.Unchanged;

            // A null value stands for a point that could not be read; it gets FailedNotAccessible
            // and no modification id.
            if (onlineValue != null)
            {
                accessState = DataPointAccessState.Ok_TableWasChanged;
            }
            else
            {
                accessState = DataPointAccessState.FailedNotAccessible;
            }

            if (onlineValue != null && accessState == DataPointAccessState.Ok_TableWasChanged)
            {
                // Only values convertible to long, or arrays, are accepted; a string such as "42"
                // is enumerable, so it is neither and ends as FailedTypeNotSupported.
                long? number = TryGetNumber(onlineValue);
                if (onlineValue.ExtendedValue == null || (!number.HasValue && !onlineValue.ExtendedValue.GetType().IsArray))
                {
                    accessState = DataPointAccessState.FailedTypeNotSupported;
                }

                if (accessState == DataPointAccessState.Ok_TableWasChanged)
                {
                    // Numbers are cached as boxed long, so an Int16 5 and an Int32 5 count as the
                    // same value and do not raise the id.
                    modificationId = SetDataPointValue(dataPointAddress, number.HasValue ? number : onlineValue.ExtendedValue).ToString(CultureInfo.InvariantCulture);
                    // Ids are compared as strings. A null or stale client id gets the full table
                    // marked Cleared. A matching id leaves the table null and the type Unchanged,
                    // while the state stays Ok_TableWasChanged.
                    if (modificationId != clientLastModificationId)
                    {
                        modificationType = EndPointDataTableModificationType.Cleared;

                        endPointDataTable = number.HasValue ? GetDataTableFromNumber(number.Value) : GetDataTableFromArray((Array)onlineValue.ExtendedValue);
                    }
                }
            }

            return new EndPointDataTableValueResult
            {
                AccessState = accessState,
                ModificationId = modificationId,
                ModificationType = modificationType,
                DataTable = endPointDataTable
            };
        }

        /// <summary>
        /// Override this to change how each array element becomes a cell; Convert.ToString turns a
        /// null element into an empty string.
        /// </summary>
        protected virtual string GetArrayElementAsInvariantString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Holds the last value seen for one address and a counter that starts at 0 and rises by
        /// one per detected change.
        /// </summary>
        class DataPointValueCache
        {
            public DataPointValueCache(string dataPointAddress)
            {
                if (dataPointAddress == null)
                {
                    throw new ArgumentNullException(@"dataPointAddress");
                }
                DataPointAddress = dataPointAddress;
            }

            public string DataPointAddress { get; private set; }

            /// <summary>
            /// Compares the last value with the new one (including arrays) and increases the
            /// modification id if the value was changed (also updates the value).
            /// </summary>
            public long UpdateValue(object newValue)
            {
                // Each cache locks itself, and SetDataPointValue already holds the dictionary lock
                // around this call, so updates for one address run one at a time.
                lock (this)
                {
                    bool changed = false;
                    // A switch between null and non-null always counts as a change.
                    if ((newValue == null && m_CachedValue != null) || (newValue != null && m_CachedValue == null))
                    {
                        changed = true;
                    }
                    else if (newValue != null && newValue.GetType().IsPrimitive)
                    {
                        if (!newValue.Equals(m_CachedValue))
                        {
                            changed = true;
                        }
                    }
                    else if (newValue != null && m_CachedValue != null && newValue.GetType().IsArray && m_CachedValue.GetType().IsArray)
                    {
                        try
                        {
                            Array newArray = (Array)newValue;
                            Array cachedArray = (Array)m_CachedValue;
                            if (newArray.Length != cachedArray.Length)
                            {
                                changed = true;
                            }
                            else
                            {
                                for (int i = 0; i < newArray.Length; i++)
                                {
                                    object element = newArray.GetValue(i);
                                    object cachedElement = cachedArray.GetValue(i);
                                    if (element == null || cachedElement == null || !element.Equals(cachedElement))
                                    {
                                        changed = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // No compare possible?
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        m_CachedValue = newValue;
                        m_ModificationId++;
                    }

                    return m_ModificationId;
                }
            }

            long m_ModificationId;
            object m_CachedValue;
        }

        /// <summary>
        /// Entries are added the first time an address is seen and are never removed, so the
        /// dictionary grows with the set of addresses read.
        /// </summary>
        long SetDataPointValue(string dataPointAddress, object newValue)
        {
            lock (m_DataPointValues)
            {
                if (!m_DataPointValues.TryGetValue(dataPointAddress, out DataPointValueCache cache))
                {
                    cache = new DataPointValueCache(dataPointAddress);
                    m_DataPointValues.Add(dataPointAddress, cache);
                }

                return cache.UpdateValue(newValue);
            }
        }

        /// <summary>
        /// Builds a new array instead of changing the caller's; a null parameter list yields just
        /// the one TablePreferred entry.
        /// </summary>
        static NamedValueParameter[] AddTablePreferredParameter(NamedValueParameter[] namedValueParametersArray)
        {
            List<NamedValueParameter> namedValueParameters;
            if (namedValueParametersArray != null)
            {
                namedValueParameters = new List<NamedValueParameter>(namedValueParametersArray);
            }
            else
            {
                namedValueParameters = new List<NamedValueParameter>();
            }

            namedValueParameters.Add(new NamedValueParameter { Name = "TablePreferred", Value = "True" });

            return namedValueParameters.ToArray();
        }

        private long? TryGetNumber(OnlineValue simpleValue)
        {
            if (simpleValue == null || simpleValue.ExtendedValue == null)
            {
                return null;
            }
            // Strings and arrays are enumerable, so they never count as numbers here.
            if (simpleValue.ExtendedValue is System.Collections.IEnumerable)
            {
                return null;
            }

            try
            {
                // Convert.ChangeType rounds fractions, so 3.7 gives 4, and true gives 1.
                return (long)Convert.ChangeType(simpleValue.ExtendedValue, typeof(long), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            // Values that cannot convert or that overflow long, such as a ulong above
            // long.MaxValue, end here as null.
            return null;
        }

        private EndPointDataTable GetDataTableFromNumber(long number)
        {
            // BitConverter emits the eight bytes in machine order. On a little-endian machine,
            // BitArray bit i is bit i of the number, so 5 yields rows "0" and "2", -1 yields 64
            // rows "0" to "63", and 0 yields no rows.
            bool[] bits = new System.Collections.BitArray(BitConverter.GetBytes(number)).Cast<bool>().ToArray();
            List<string> setIndexes = new List<string>();
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                {
                    setIndexes.Add(i.ToString(CultureInfo.InvariantCulture));
                }
            }

            EndPointDataTableRow[] endPointDataTableRows = setIndexes.Select(static a => new EndPointDataTableRow { Items = new string[] { a } }).ToArray();
            return new EndPointDataTable { Rows = endPointDataTableRows };
        }

        EndPointDataTable GetDataTableFromArray(Array array)
        {
            try
            {
                List<string> valueList = new List<string>();
                // Enumerating an Array visits every element, row by row for multi-dimensional
                // arrays, and each element becomes one single-cell row.
                foreach (object element in array)
                {
                    string value = GetArrayElementAsInvariantString(element);
                    valueList.Add(value);
                }

                EndPointDataTableRow[] endPointDataTableRows = valueList.Select(static a => new EndPointDataTableRow { Items = new string[] { a } }).ToArray();
                return new EndPointDataTable { Rows = endPointDataTableRows };
            }
            catch (Exception)
            {
            }

            // A throwing element formatter ends here, giving a null table while the access state
            // stays Ok_TableWasChanged.
            return null;
        }

        static EndPointDataPoint CreateEndPointDataPoint(EndPointDataTableDataPoint a)
        {
            return new EndPointDataPoint { DataPointAddress = a.DataPointAddress, Parameters = AddTablePreferredParameter(a.Parameters) };
        }

        /// <summary>
        /// The wrapped adapter that performs the actual reads; it is set once in the constructor.
        /// </summary>
        private readonly AccessAdapterBase m_SimpleValueAccess;
        /// <summary>
        /// Per-address caches keyed by data point address; the dictionary is also the lock object
        /// for lookup and insert.
        /// </summary>
        private readonly Dictionary<string, DataPointValueCache> m_DataPointValues;
    }
}
