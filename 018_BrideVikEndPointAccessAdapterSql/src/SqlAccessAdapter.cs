/*
 * Maps data-point reads, writes and table reads onto SQL statements run through a connection
 * creator that Connect stores and Disconnect clears. Each address is parsed into either a
 * placeholder address, whose value lives in an in-memory per-user storage, or a query address of
 * type Read or Command. Point reads gather their resolved read statements with the slot each
 * belongs to, let SqlQueryOptimizer merge them, and run each merged statement on its own task,
 * retrying one by one when a merged result does not fit. Every database call opens and disposes
 * its own connection from the stored creator. Initialize supplies the parameters that Connect and
 * TestConnection pass to the connection factory, so it is expected to run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Exposes several access interfaces from one object; GetService hands out this same instance
    /// for any of them, so all callers share one connection state and one placeholder storage.
    /// </summary>
    public sealed class SqlAccessAdapter : IEndPointAccessAdapter, IEndPointAccess, IDataTableEndPointAccess, IEndPointAdapterAccessConnectionTest, IServiceProvider
    {


        /// <summary>
        /// The address provider and placeholder storage live as long as the adapter and are shared
        /// by statement building, reads, writes and the session persistence object from GetService.
        /// </summary>
        public SqlAccessAdapter()
        {
            m_AddressInfoProvider = new AddressInfoProvider();
            m_PlaceValueHolderStorage = new PlaceHolderValueStorage();
        }

        /// <summary>
        /// Returns one result per requested data point, in request order. A per-point exception
        /// becomes an Error entry, so one bad address never fails the whole request, and the
        /// overall Result is success whenever the adapter was connected at the start.
        /// </summary>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            // Start tick for the elapsed time computed in the finally block.
            int startTimeInMilliseconds = Environment.TickCount;
            try
            {
                List<SqlReadQueryWithDataPointIndex> sqlReadQueriesWithDataPointIndexesList = new List<SqlReadQueryWithDataPointIndex>();

                // Slots for resolved read queries stay null here and are filled later by
                // FillResultsWithOptimizedQueries; every other branch fills its slot directly.
                DataPointValueResult[] dataPointValueResults = new DataPointValueResult[request.DataPoints.Length];

                // A disconnect after this check is still handled: GetResolvedSqlQuery then returns
                // null and the point becomes Error.
                if (!this.IsConnected)
                {
                    return new EndPointReadValuesResult { Result = CreateErrorResult("Not connected") };
                }

                // Parse and create data point values
                for (int i = 0; i < request.DataPoints.Length; i++)
                {

                    EndPointDataPoint dataPoint = request.DataPoints[i];
                    try
                    {
                        AddressInfo addressInfo = m_AddressInfoProvider.GetAddressInfo(dataPoint.DataPointAddress);
                        // Placeholder values come from the per-user storage without touching the
                        // database; a failed lookup gives Error with a null value.
                        if(addressInfo.AddressType == AddressType.PlaceholderAddress)
                        {
                            PlaceHolderValue placeHolderValue = this.m_PlaceValueHolderStorage.GetPlaceHolderValue(addressInfo, request.User);

                            DataPointValueResult dataPointValueResult = new DataPointValueResult()
                            {
                                Value = placeHolderValue.IsSucceeded ? placeHolderValue.Value : null,
                                AccessState = placeHolderValue.IsSucceeded ? DataPointAccessState.Valid : DataPointAccessState.Error
                            };

                            dataPointValueResults[i] = dataPointValueResult;
                        }
                        else if (addressInfo.AddressType == AddressType.QueryAddress)
                        {
                            QueryAddressInfo queryAddressInfo = (QueryAddressInfo)addressInfo;
                            if (queryAddressInfo.QueryType == QueryType.Read)
                            {
                                // Null when the adapter lost its connection creator in the
                                // meantime or the builder produced no statement.
                                SqlStatement sqlStatement = this.GetResolvedSqlQuery(queryAddressInfo, request.User);
                                if (sqlStatement != null)
                                {
                                    SqlReadQueryWithDataPointIndex sqlReadQueryWithDataPointIndex = new SqlReadQueryWithDataPointIndex();
                                    sqlReadQueryWithDataPointIndex.SqlQuery = sqlStatement;
                                    // The index lets the merged results be written back into the
                                    // matching slot of dataPointValueResults.
                                    sqlReadQueryWithDataPointIndex.DataPointIndex = i;

                                    sqlReadQueriesWithDataPointIndexesList.Add(sqlReadQueryWithDataPointIndex);
                                }
                                else
                                {
                                    DataPointValueResult dataPointValueResult = new DataPointValueResult() { AccessState = DataPointAccessState.Error };
                                    dataPointValueResults[i] = dataPointValueResult;
                                }
                            }
                            else
                            {
                                //
                                // Allow not read write queries
                                // 
                                DataPointValueResult dataPointValueResult = new DataPointValueResult() { AccessState = DataPointAccessState.Valid, Value = "0" };
                                // A command address therefore reads as a Valid "0", which matches
                                // WriteValues running the command only when "1" is written.
                                dataPointValueResults[i] = dataPointValueResult;
                            }
                        }
                        else
                        {
                            // Any address type other than placeholder or query cannot be read and
                            // is marked Error.
                            DataPointValueResult dataPointValueResult = new DataPointValueResult() { AccessState = DataPointAccessState.Error };
                            dataPointValueResults[i] = dataPointValueResult;
                        }
                    }
                    catch (Exception ex)
                    {
                        DataPointValueResult dataPointValueResult = new DataPointValueResult() { AccessState = DataPointAccessState.Error };
                        dataPointValueResults[i] = dataPointValueResult;
                    }
                }

                // Blocks until every merged query task has finished, so all deferred slots are
                // filled before the result is returned.
                dataPointValueResults = FillResultsWithOptimizedQueries(dataPointValueResults, sqlReadQueriesWithDataPointIndexesList);


                return new EndPointReadValuesResult { Result = CreateSucceededResult(), Values = dataPointValueResults };
            }
            finally
            {
                int elapsedTimeInMilliseconds = Environment.TickCount - startTimeInMilliseconds;
            }
        }

        /// <summary>
        /// Processes every item even after a failure and reports one combined result: placeholder
        /// writes go to the storage, command addresses run their statement, and read-query or
        /// unknown addresses count as failures. Unlike ReadValues, no per-item catch wraps this
        /// loop, so an exception from address parsing ends the call.
        /// </summary>
        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            if (!this.IsConnected)
            {
                return CreateErrorResult("Not connected");
            }

            bool someWritesFailed = false;

            foreach (var item in request.DataPointValues)
            {
                // Parse and create data point values
                string dataPointAddress = item.DataPoint.DataPointAddress;

                AddressInfo addressInfo = m_AddressInfoProvider.GetAddressInfo(dataPointAddress);

                if (addressInfo.AddressType == AddressType.PlaceholderAddress)
                {
                    if(!this.m_PlaceValueHolderStorage.SetPlaceHolderValue(addressInfo, request.User, item.Value))
                    {
                        someWritesFailed = true;
                    }
                }
                else if (addressInfo.AddressType == AddressType.QueryAddress && ((QueryAddressInfo)addressInfo).QueryType == QueryType.Command)
                {
                    //
                    // Commands are only executed when triggered with "1"
                    //
                    if (!string.IsNullOrEmpty(item.Value) && item.Value.Trim() == "1")
                    {
                        SqlStatement sqlQuery = this.GetResolvedSqlQuery(addressInfo, request.User);
                        if(sqlQuery == null)
                        {
                            someWritesFailed = true;
                        }
                        else if (!this.ExecuteDatabaseWriteCommand(sqlQuery))
                        {
                            someWritesFailed = true;
                        }
                    }
                }
                else
                {
                    // Writing to a Read query address, or to an address of any other type, lands
                    // here.
                    someWritesFailed = true;
                }           
            }


            if (someWritesFailed)
            {
                return CreateErrorResult("Write errors");

            }
            else
            {
                return CreateSucceededResult();
            }
        }





        /// <summary>
        /// Returns one table result per requested data point, in request order. Only Read query
        /// addresses produce a table; every row of the result set is converted to strings and the
        /// result is marked Reset with no ModificationId. Any other address or an exception yields
        /// an Error result without a table, and the overall Result is success whenever connected.
        /// </summary>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            int startTimeInMilliseconds = Environment.TickCount;
            try
            {
                if (!this.IsConnected)
                {
                    return new EndPointReadDataTablesResult { Result = CreateErrorResult("Not connected") };
                }

                List<EndPointDataTableValueResult> dataTableValueResults = new List<EndPointDataTableValueResult>();


                // Parse and create data point values
                foreach (EndPointDataTableDataPoint dataPoint in request.DataPoints)
                {
                    // Stays null when the address is not a Read query or an exception was thrown,
                    // which the block below turns into an Error result.
                    EndPointDataTableValueResult dataTableValueResult = null;

                    try
                    {
                        AddressInfo addressInfo = m_AddressInfoProvider.GetAddressInfo(dataPoint.DataPointAddress);
                        if (addressInfo.AddressType == AddressType.QueryAddress)
                        {
                            QueryAddressInfo queryAddressInfo = (QueryAddressInfo)addressInfo;
                            if (queryAddressInfo.QueryType == QueryType.Read)
                            {
                                SqlStatement sqlStatement = this.GetResolvedSqlQuery(queryAddressInfo, request.User);
                                List<EndPointDataTableRow> endPointDataTableRows = null;
                                if (sqlStatement != null)
                                {
                                    // Null means a database failure and becomes Error; a query
                                    // returning zero rows gives an empty list and stays Valid with
                                    // an empty Rows array.
                                    endPointDataTableRows = this.GetEndPointDataTableRowsFromDatabase(sqlStatement);
                                }
                                dataTableValueResult = new EndPointDataTableValueResult
                                {
                                    AccessState = endPointDataTableRows != null ? DataPointAccessState.Valid : DataPointAccessState.Error,
                                    DataTable = new EndPointDataTable
                                    {
                                        Rows = endPointDataTableRows?.ToArray()
                                    },
                                    ModificationId = null,
                                    ModificationType = EndPointDataTableModificationType.Reset,
                                };
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    if (dataTableValueResult == null)
                    {
                        //
                        // Invalid data point address
                        //
                        dataTableValueResult = new EndPointDataTableValueResult
                        {
                            AccessState = DataPointAccessState.Error,
                            ModificationId = null,
                            ModificationType = EndPointDataTableModificationType.Reset,
                        };
                    }


                    dataTableValueResults.Add(dataTableValueResult);
                }

                return new EndPointReadDataTablesResult { Result = CreateSucceededResult(), Values = dataTableValueResults.ToArray() };
            }
            finally
            {
                int elapsedTimeInMilliseconds = Environment.TickCount - startTimeInMilliseconds;
            }
        }



        /// <summary>
        /// Only stores settings and does not connect. DatabaseTimeZone defaults to Local and
        /// TimeoutInSeconds to 5 when the parameters lack them.
        /// </summary>
        public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            this._parameters = parameters;

            this._databaseTimeZone = ConnectionUtilities.GetParameter(parameters, "DatabaseTimeZone", DatabaseTimeZoneType.Local);

            _commandTimeoutInSeconds = ConnectionUtilities.GetParameter(parameters, "TimeoutInSeconds", 5);
            this._initialized = true;
        }


        /// <summary>
        /// True only between a successful Connect and the next Disconnect, because only those two
        /// set m_ConnectionCreator.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return m_ConnectionCreator != null;
            }
        }

        /// <summary>
        /// Example: the default 5 seconds gives 5000.
        /// </summary>
        public int TimeoutInMilliseconds
        {
            get
            {
                return _commandTimeoutInSeconds * 1000;
            }
        }

        /// <summary>
        /// Always disconnects first, which raises IsConnectedChanged when a creator was present, so
        /// a reconnect raises the event twice. The new creator is stored only after one test
        /// connection opened without error. The lock serializes Connect and Disconnect; the nested
        /// Disconnect call takes the same lock again, which Monitor allows on the same thread.
        /// </summary>
        public EndPointOperationResult Connect()
        {
            bool didConnect = false;
            string reasonMessage = null;
            ConnectionCreator connectionCreator = null;
            lock (this)
            {
                try
                {
                    this.Disconnect();

                    // A null creator leaves didConnect false with no reason message, so the result
                    // reads "Connect error".
                    connectionCreator = ConnectionCreatorFactory.Create(_parameters);

                    if (connectionCreator != null)
                    {
                        // Opening and immediately disposing one connection proves the database is
                        // reachable before the creator is published.
                        using (var test = connectionCreator.Create())
                        {
                        }

                        didConnect = true;
                    }
                }
                catch (Exception ex)
                {
                    didConnect = false;
                    reasonMessage = ex.Message;
                }

                if (didConnect)
                {
                    m_ConnectionCreator = connectionCreator;
                }
            }




            if (didConnect)
            {
                // Raised outside the lock so handlers can call back into Connect or Disconnect.
                if (this.IsConnectedChanged != null)
                {
                    this.IsConnectedChanged(this, EventArgs.Empty);
                }
            }

            if (!didConnect)
            {
                return CreateErrorResult(reasonMessage ?? "Connect error");
            }
            else
            {
                return CreateSucceededResult();
            }
        }



        /// <summary>
        /// Clears the creator so IsConnected turns false and later CreateConnection calls return
        /// null. Connections are opened per operation and not tracked here, so none are closed.
        /// Returns success even when the adapter was not connected.
        /// </summary>
        public EndPointOperationResult Disconnect()
        {
            bool wasConnected = false;
            lock (this)
            {
                if (m_ConnectionCreator != null)
                {
                    m_ConnectionCreator = null;
                    wasConnected = true;
                }
            }

            if (wasConnected)
            {
                // Raised only on an actual change from connected to disconnected.
                if (this.IsConnectedChanged != null)
                {
                    this.IsConnectedChanged(this, EventArgs.Empty);
                }
            }
            return CreateSucceededResult();
        }

        public event EventHandler IsConnectedChanged;


        /// <summary>
        /// Decides how DateTime values are converted both when reading result columns and when
        /// binding command parameters.
        /// </summary>
        private DatabaseTimeZoneType _databaseTimeZone;
        /// <summary>
        /// Volatile because it is read by the query tasks started in ExecuteQueryAsync; it is also
        /// the CommandTimeout in seconds for every command.
        /// </summary>
        private volatile int _commandTimeoutInSeconds;

        private IEnumerable<OnlineNamedParameter> _parameters;
        private volatile bool _initialized;
        private readonly AddressInfoProvider m_AddressInfoProvider;
        private readonly PlaceHolderValueStorage m_PlaceValueHolderStorage;

        /// <summary>
        /// Null means disconnected; readers copy it or use the null-conditional operator so a
        /// concurrent Disconnect does not break a call halfway.
        /// </summary>
        private volatile ConnectionCreator m_ConnectionCreator;

        /// <summary>
        /// Copies the creator once so a concurrent Disconnect cannot null it between the check and
        /// the use. The builder receives the placeholder storage and user name, so a statement may
        /// draw on that user's placeholder values, plus the creator's parameter info. Callers pass
        /// only query addresses, which the cast relies on.
        /// </summary>
        private SqlStatement GetResolvedSqlQuery(AddressInfo addressInfo, string username)
        {
            ConnectionCreator connectionCreator = this.m_ConnectionCreator;
            if (connectionCreator == null)
            {
                return null;
            }
            SqlStatementBuilder sqlBuilder = new SqlStatementBuilder(this.m_AddressInfoProvider, this.m_PlaceValueHolderStorage, connectionCreator.CommandParameterInfo);

            return sqlBuilder.CreateSqlStatement((QueryAddressInfo)addressInfo, username);
        }

        /// <summary>
        /// Tries the current parameters without touching the stored creator or raising
        /// IsConnectedChanged, so it works whether or not the adapter is connected. On failure the
        /// exception message becomes ResultText; a null creator reports the NotSupportedException
        /// message.
        /// </summary>
        public ConnectionTestResult TestConnection(EndPointConnectionTestRequest request)
        {
            string failedReason = "";
            DbConnectionWrapper connection = null;
            try
            {
                ConnectionCreator connectionCreator = ConnectionCreatorFactory.Create(_parameters);
                if (connectionCreator == null)
                {
                    throw new NotSupportedException("Can't create connection");
                }
                connection = connectionCreator.Create();
            }
            catch (Exception ex)
            {
                failedReason = ex.Message;
            }


            if (connection != null)
            {
                connection.Dispose();
                return new ConnectionTestResult
                {
                    IsSucceeded = true
                };
            }
            else
            {
                return new ConnectionTestResult
                {
                    IsSucceeded = false,
                    ResultText = failedReason
                };
            }
        }

        /// <summary>
        /// Runs one statement on a fresh connection and returns its rows as string arrays, or null
        /// on any failure, including being disconnected. DateTime columns are normalized to UTC:
        /// with Local, a stored 12:00 on a machine at UTC+2 becomes 10:00 UTC, while with the other
        /// setting the value is only labeled as UTC. Booleans become "1" or "0".
        /// </summary>
        private List<EndPointDataTableRow> GetEndPointDataTableRowsFromDatabase(SqlStatement sqlStatement)
        {
            try
            {

                List<EndPointDataTableRow> dataTableRows = new List<EndPointDataTableRow>();
                using (var connection = this.CreateConnection())
                {
                    if (connection == null)
                    {
                        return null;
                    }

                    using (var command = connection.DbConnection.CreateCommand())
                    {
                        command.CommandText = sqlStatement.CommandText;
                        command.CommandTimeout = _commandTimeoutInSeconds;

                        AddCommandParametersIfRequired(command, sqlStatement);

                        using (IDataReader r = command.ExecuteReader())
                        {
                            // One buffer sized from FieldCount is reused for every row; GetValues
                            // overwrites it each time.
                            object[] valuesArray = new object[r.FieldCount];
                            while (r.Read())
                            {
                                int fieldCount = r.GetValues(valuesArray);
                                EndPointDataTableRow dataTableRow = new EndPointDataTableRow { Items = new string[fieldCount] };
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    object fieldValue = valuesArray[i];
                                    if (fieldValue is DateTime)
                                    {
                                        DateTime dateTime = (DateTime)fieldValue;
                                        if (this._databaseTimeZone == DatabaseTimeZoneType.Local)
                                        {
                                            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
                                            dateTime = dateTime.ToUniversalTime();
                                        }
                                        else
                                        {
                                            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                                        }

                                        fieldValue = dateTime;
                                    }
                                    else if (fieldValue is bool)
                                    {
                                        bool value = (bool)fieldValue;
                                        if (value)
                                        {
                                            fieldValue = "1";
                                        }
                                        else
                                        {
                                            fieldValue = "0";
                                        }
                                    }
                                    // Invariant culture keeps the text independent of the
                                    // machine's locale, so 3.5 becomes "3.5" rather than "3,5". A
                                    // DBNull field becomes an empty string.
                                    dataTableRow.Items[i] = System.Convert.ToString(fieldValue, CultureInfo.InvariantCulture);
                                }

                                dataTableRows.Add(dataTableRow);
                            }
                        }
                    }
                }
                return dataTableRows;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Returns true once ExecuteNonQuery completes, whatever the affected row count; a null
        /// statement, no connection or any exception gives false.
        /// </summary>
        private bool ExecuteDatabaseWriteCommand(SqlStatement sqlQuery)
        {
            if (sqlQuery == null)
            {
                return false;
            }

            try
            {
                using (var connection = this.CreateConnection())
                {
                    if (connection == null)
                    {
                        return false;
                    }

                    using (var command = connection.DbConnection.CreateCommand())
                    {

                        command.CommandText = sqlQuery.CommandText;
                        command.CommandTimeout = _commandTimeoutInSeconds;
                        AddCommandParametersIfRequired(command, sqlQuery);
                        command.ExecuteNonQuery();




                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Binds the statement's parameters in array order and always returns true. DateTime values
        /// are treated as UTC and moved to local time when the database stores local time: 10:00
        /// UTC on a UTC+2 machine is bound as 12:00. When the creator requires it, the value is
        /// then passed as an OLE Automation date double instead.
        /// </summary>
        private bool AddCommandParametersIfRequired(IDbCommand command, SqlStatement statement)
        {
            GenericCommandParameter[] paramters = statement.OptionalCommandParameters;
            if (paramters == null || paramters.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < paramters.Length; i++)
            {
                GenericCommandParameter item = paramters[i];

                IDbDataParameter dbParameter = command.CreateParameter();
                dbParameter.ParameterName = item.Name;
                // The parameter joins the command before its value is set; the value is assigned
                // at the end of the iteration.
                command.Parameters.Add(dbParameter);

                object value = item.Value;
                if (value is DateTime)
                {
                    DateTime dateTime = (DateTime)value;
                    dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

                    //
                    // Query parameters are automaticalt converted to UTC... so we need to convert it back to local...
                    //
                    if (this._databaseTimeZone == DatabaseTimeZoneType.Local)
                    {
                        dateTime = dateTime.ToLocalTime();
                    }
                    value = dateTime;

                    if (this.m_ConnectionCreator.CommandParameterInfo.IsOADateRequired)
                    {
                        value = dateTime.ToOADate();
                    }
                }
                dbParameter.Value = value;
            }

            return true;
        }

        /// <summary>
        /// Null when disconnected; otherwise each call returns a new wrapper that the caller owns
        /// and disposes.
        /// </summary>
        private DbConnectionWrapper CreateConnection()
        {
            return this.m_ConnectionCreator?.Create();
        }

        /// <summary>
        /// Starts one thread-pool task per merged statement and waits for all of them. The tasks
        /// write into the shared array by index and the same array is returned.
        /// </summary>
        private DataPointValueResult[] FillResultsWithOptimizedQueries(DataPointValueResult[] dataPointValueResults, List<SqlReadQueryWithDataPointIndex> sqlReadQueriesWithDataPointIndexesList)
        {
            MergedSqlStatement[] mergedSqlStatements = SqlQueryOptimizer.GetMergedQueries(sqlReadQueriesWithDataPointIndexesList).ToArray();

            List<Task> getResultTasks = new List<Task>();

            foreach (MergedSqlStatement mergedSqlStatement in mergedSqlStatements)
            {
                Task task = this.ExecuteQueryAsync(mergedSqlStatement, dataPointValueResults);
                getResultTasks.Add(task);
            }


            Task.WaitAll(getResultTasks.ToArray());
            return dataPointValueResults;
        }

        /// <summary>
        /// Runs a merged statement and, when any of its slots failed and it covers more than one
        /// data point, reruns every single statement separately so one bad query does not fail its
        /// neighbours. Example: three points merged into one statement that returns a row with two
        /// columns are all marked Error, then each single statement runs and overwrites its own
        /// slot. A failed single-point statement is not retried.
        /// </summary>
        private Task ExecuteQueryAsync(MergedSqlStatement mergedSqlStatement, DataPointValueResult[] dataPointValueResults)
        {

            return Task.Run(() =>
            {
                bool hasException;
                try
                {
                    hasException = this.ExecuteQuery(mergedSqlStatement.CombinedSqlStatement, mergedSqlStatement.DataPointIndicies.ToList(),
                        dataPointValueResults);
                }
                catch (Exception ex)
                {
                    hasException = true;
                }



                if (hasException && mergedSqlStatement.DataPointIndicies.Count > 1)
                {
                    //
                    // Invalid merged query... force query one by one...
                    //
                    for (int i = 0; i < mergedSqlStatement.DataPointIndicies.Count; i++)
                    {
                        // SingleSqlStatements and DataPointIndicies are parallel lists: position i
                        // holds the statement for slot DataPointIndicies[i].
                        SqlStatement sqlStatement = mergedSqlStatement.SingleSqlStatements[i];
                        int dataPointIndex = mergedSqlStatement.DataPointIndicies[i];

                        ExecuteQuery(sqlStatement, new List<int> { dataPointIndex }, dataPointValueResults);
                    }
                }
                return;
            });
        }


        /// <summary>
        /// Returns true on failure despite the variable name. The result must be exactly one row
        /// with as many columns as there are indexes; column k goes to the k-th index. Example:
        /// indexes [4, 7] and row ["12", "abc"] give slot 4 "12" and slot 7 "abc". Zero rows,
        /// several rows, a column count mismatch or a database failure mark every listed slot
        /// Error.
        /// </summary>
        private bool ExecuteQuery(SqlStatement query, List<int> dataPointIndicies,
            DataPointValueResult[] dataPointValueResults)
        {


            bool hasException = false;
            List<EndPointDataTableRow> queryResult;
            try
            {
                queryResult = this.GetEndPointDataTableRowsFromDatabase(query);
            }
            catch (Exception ex)
            {
                queryResult = null;
            }

            int fieldIndex = 0;
            foreach (int dataPointIndex in dataPointIndicies)
            {
                if (queryResult != null && queryResult.Count == 1 && dataPointIndicies.Count == queryResult[0].Items.Length)
                {
                    string resultValue = queryResult[0].Items[fieldIndex];
                    DataPointValueResult dataPointValueResult = new DataPointValueResult()
                    {
                        Value = resultValue,
                        AccessState = DataPointAccessState.Valid
                    };
                    dataPointValueResults[dataPointIndex] = dataPointValueResult;
                }
                else
                {
                    hasException = true;

                    DataPointValueResult dataPointValueResult = new DataPointValueResult { AccessState = DataPointAccessState.Error };
                    dataPointValueResults[dataPointIndex] = dataPointValueResult;
                }
                fieldIndex++;
            }
            return hasException;
        }

        /// <summary>
        /// Returns this adapter for any type it is an instance of, such as one of its interfaces,
        /// and a new session persistence wrapper around the shared placeholder storage for
        /// IEndPointAccessSessionPersistence; otherwise null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                return null;
            }

            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }


            if (serviceType == typeof(IEndPointAccessSessionPersistence))
            {
                //
                // Return session persistence storage with PlaceHolderStorage
                // 
                return new SqlEndPointAdapterSessionPersistence(this.m_PlaceValueHolderStorage);
            }

            return null;
        }

        /// <summary>
        /// Failed operation result carrying the given message.
        /// </summary>
        private static EndPointOperationResult CreateErrorResult(string errorMessage)
        {
            return new EndPointOperationResult
            {
                IsSucceeded = false,
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Successful operation result without a message.
        /// </summary>
        private static EndPointOperationResult CreateSucceededResult()
        {
            return new EndPointOperationResult
            {
                IsSucceeded = true
            };
        }
    }
}
