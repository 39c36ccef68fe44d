/*
 * Exposes message handling as a system endpoint. It serves table reads of pending messages, their
 * ids and archived messages, a value read of the active system errors, and writes that acknowledge
 * messages or confirm errors. The constructor builds an event listener and then the
 * actual-messages collection on top of it. That collection is handed to the SQLite archive writer,
 * an optional CSV writer and an optional email dispatcher, while the archive reader and a
 * latest-messages cache serve archived reads. ReadValues, WriteValues and ReadDataTables lock the
 * instance and return an error once Dispose has set the disposing flag. Table reads carry
 * modification ids, so a client that sends back the id it last saw gets NoModifications instead of
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.ApplicationServer.Standard.SystemEndPointAdapters;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public sealed class MessagesEndPointAccess : ISystemEndPointAccess, IEndPointAccess, IDataTableEndPointAccess, IConnectionAccessFactory, IDisposable
    {
        /// <summary>
        /// Holds the current messages. Its modification counter is part of every modification id
        /// for the actual tables. It is also part of the id for filtered archive reads whose range
        /// reaches the present. The same object is exposed as LogMessageEventNotifier.
        /// </summary>
        private readonly ActualMessagesCollection m_ActualMessages;
        /// <summary>
        /// Serves ArchivedMessages reads that have no filter. It is built from the reader and
        /// writer and capped at MaxReadRowsCount rows.
        /// </summary>
        private readonly ArchivedLatestMessagesCache m_ArchivedLatestMessagesCache;
        private readonly MessageEventListener m_MessageEventListener;
        /// <summary>
        /// Turns the ClassFilter and GroupFilter values into a filter whose Id becomes the first
        /// part of the ActualMessages modification id.
        /// </summary>
        private readonly ActualMessageFilterCache m_ActualMessageFilterCache;
        /// <summary>
        /// Turns the data point parameters into an archive filter; its HasFilters and Id steer
        /// GetArchivedMessagesResult.
        /// </summary>
        private readonly ArchivedMessageFilterCache m_ArchivedMessageFilterCache;
        private readonly IDiagnosisAccess m_DiagnosisAccess;

        #region Data archiving
        private readonly SqliteArchiveWriter m_SqliteArchiveWriter;
        private readonly SqliteArchiveReader m_SqliteArchiveReader;
        /// <summary>
        /// Shared by every ConnectionAccess created through IConnectionAccessFactory.Create. The
        /// archive context's ForceReleaseConnectionsRequested event closes its connections.
        /// </summary>
        private readonly ConnectionSelector m_ConnectionSelector;
        private readonly SqliteArchiveContext m_SqliteArchiveContext;
        /// <summary>
        /// Null when no CSV context is given, which is why Dispose uses the null-conditional call.
        /// </summary>
        private readonly CsvFilesWriter m_CsvFilesWriter;
        #endregion

        #region Email Notification
        /// <summary>
        /// Null when no email dispatcher context is given; it is disposed with a null-conditional
        /// call as well.
        /// </summary>
        private readonly EmailDispatcher m_EmailDispatcher;
        #endregion

        public ILogMessageEventNotifier LogMessageEventNotifier => m_ActualMessages;
        public MessageEventListener MessageEventListener => m_MessageEventListener;

        /// <summary>
        /// archiveContext and diagnosisAccess must be non-null or the constructor throws. The CSV
        /// and email contexts may be null, and then their writer or dispatcher is not created.
        /// </summary>
        public MessagesEndPointAccess([NotNull] SqliteArchiveContext archiveContext, 
                                      CsvFilesArchiveContext csvFilesContext, 
                                      EmailDispatcherContext emailDispatcherContext, 
                                      PushNotificationContext pushNotificationContext, 
                                      MessagesData messagesData, 
                                      [NotNull] IDiagnosisAccess diagnosisAccess)
        {
            if (archiveContext == null)
            {
                throw new ArgumentNullException(nameof(archiveContext));
            }

            if (diagnosisAccess == null)
            {
                throw new ArgumentNullException(nameof(diagnosisAccess));
            }

            // The listener must exist before the collection, because the collection's constructor
            // receives it.
            m_MessageEventListener = new MessageEventListener(diagnosisAccess, pushNotificationContext); //muss zuerst da sein
            m_ActualMessages = new ActualMessagesCollection(m_MessageEventListener);

            m_ConnectionSelector = new ConnectionSelector(archiveContext);

            // The writer and reader both get this instance as their connection factory. The
            // connections they request therefore come from the explicit Create below, over the
            // shared m_ConnectionSelector.
            m_SqliteArchiveWriter = new SqliteArchiveWriter(actualMessages: m_ActualMessages, 
                                                            connectionAccessFactory: this, 
                                                            sqliteArchiveContext: archiveContext, 
                                                            diagnosisAccess: diagnosisAccess);

            m_DiagnosisAccess = diagnosisAccess;

            if (csvFilesContext != null)
            {
                m_CsvFilesWriter = new CsvFilesWriter(csvFilesContext, m_ActualMessages, diagnosisAccess);
            }
            m_SqliteArchiveReader = new SqliteArchiveReader(archiveContext,
                                                            connectionAccessFactory: this, 
                                                            diagnosisAccess: diagnosisAccess);

            m_SqliteArchiveContext = archiveContext;

            // The same MaxReadRowsCount limit is used for the filtered archive queries further
            // down.
            m_ArchivedLatestMessagesCache = new ArchivedLatestMessagesCache(reader: m_SqliteArchiveReader,
                                                                            writer: m_SqliteArchiveWriter,
                                                                            maxCount: m_SqliteArchiveContext.MaxReadRowsCount);

            m_ActualMessageFilterCache = new ActualMessageFilterCache();
            m_ArchivedMessageFilterCache = new ArchivedMessageFilterCache(messagesData);

            // Dispose removes this handler again, so the archive context no longer holds a
            // reference to a disposed instance.
            m_SqliteArchiveContext.ForceReleaseConnectionsRequested += M_SqliteArchiveContext_ForceReleaseConnectionsRequested;

            if (emailDispatcherContext != null)
            {
                m_EmailDispatcher = new EmailDispatcher(emailDispatcherContext, m_ActualMessages, diagnosisAccess);
            }

            // The Messages feature is reported as configured only when messagesData is non-null
            // and AnyAllowNull holds for its Messages.
            if (messagesData != null
               && messagesData.Messages.AnyAllowNull())
            {
                diagnosisAccess.SetFeatureConfigured(ConfiguredFeatureTypes.Messages);
            }
        }

        /// <summary>
        /// Set under the instance lock in Dispose. The read and write methods check it under the
        /// same lock, so no request that starts after disposal reaches the disposed parts.
        /// </summary>
        private volatile bool m_IsDisposing;
        public void Dispose()
        {
            lock (this)
            {
                m_IsDisposing = true;

                // Unsubscribing first means a force-release request raised after this point no
                // longer reaches the connection selector.
                m_SqliteArchiveContext.ForceReleaseConnectionsRequested -= M_SqliteArchiveContext_ForceReleaseConnectionsRequested;

                // The cache, archive writer, CSV writer and reader are disposed before the
                // actual-messages collection and the connection selector they were created with.
                // The listener, which the collection was built on, goes last.
                m_ArchivedLatestMessagesCache.Dispose();
                m_SqliteArchiveWriter.Dispose();
                m_CsvFilesWriter?.Dispose();
                m_SqliteArchiveReader.Dispose();

                m_ActualMessages.Dispose();
                m_ConnectionSelector.Dispose();
                m_EmailDispatcher?.Dispose();
                m_MessageEventListener.Dispose();
            }
        }

        /// <summary>
        /// Forwards the startup data to the listener. Unlike the read and write methods, it takes
        /// no lock and does not check the disposing flag.
        /// </summary>
        public void Start([NotNull] ScriptDataPointContext scriptDataPointContext, MessagesData messagesData, IOperatorDeviceAccess operatorDeviceAccess, IReadOnlyDictionary<string, DataPointInfo> dataPointInfos)
        {
            m_MessageEventListener.Start(scriptDataPointContext, messagesData, operatorDeviceAccess, dataPointInfos);
        }

        public string Name => "AEA19C6D-830E-4BE0-A413-D9AB94CD48EB";

        /// <summary>
        /// A new array is built on every access. In this class, ActualSystemErrors is answered by
        /// ReadValues, the three other table points by ReadDataTables, and SetAcknowledged and
        /// ConfirmSystemErrors by WriteValues.
        /// </summary>
        public IEnumerable<SystemDataPointData> SupportedDataPoints => new[]
        {
                new SystemDataPointData(
                    name: "ActualMessages",
                    type: DataPointDataType.Table,
                    sourceValueType: SourceValueType.Any),

                new SystemDataPointData(
                    name: "ArchivedMessages",
                    type: DataPointDataType.Table,
                    sourceValueType: SourceValueType.Any),

                new SystemDataPointData(
                    name: "ActualMessageIds",
                    type: DataPointDataType.Table,
                    sourceValueType: SourceValueType.Any),

                new SystemDataPointData(
                    name: "SetAcknowledged",
                    type: DataPointDataType.ReadWrite,
                    sourceValueType: SourceValueType.String),

                new SystemDataPointData(
                    name: "ActualSystemErrors",
                    type: DataPointDataType.Table,
                    sourceValueType: SourceValueType.Any),

                new SystemDataPointData(
                    name: "ConfirmSystemErrors",
                    type: DataPointDataType.ReadWrite,
                    sourceValueType: SourceValueType.Any),
        };

        /// <summary>
        /// Returns one result per requested data point, in request order. Only ActualSystemErrors
        /// yields a value; any other address gets DataPointNotFound while the overall result still
        /// reports success.
        /// </summary>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            lock (this)
            {
                if (m_IsDisposing)
                {
                    return new EndPointReadValuesResult {Result = EndPointOperationResultHelper.CreateErrorResult("Object already disposed")};
                }

                var result = new List<DataPointValueResult>();

                foreach (var dataPoint in request.DataPoints)
                {
                    if (dataPoint.DataPointAddress == "ActualSystemErrors")
                    {
                        // The active error types are cast to long and sent as a decimal string in
                        // the invariant culture.
                        var value = (long) m_DiagnosisAccess.ErrorLogItemManager.GetActiveErrorTypes();
                        result.Add(new DataPointValueResult {AccessState = DataPointAccessState.Valid, Value = value.ToString(CultureInfo.InvariantCulture)});
                    }
                    else
                    {
                        result.Add(new DataPointValueResult {AccessState = DataPointAccessState.DataPointNotFound});
                    }
                }

                var values = result.ToArray();

                return new EndPointReadValuesResult
                {
                    Result = EndPointOperationResultHelper.CreateSucceededResult(),
                    Values = values
                };
            }
        }

        /// <summary>
        /// Points are handled in request order, and the method returns at the first failing or
        /// unsupported point. Points handled earlier in the same request stay applied when an error
        /// is returned.
        /// </summary>
        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            lock (this)
            {
                if (m_IsDisposing)
                {
                    return EndPointOperationResultHelper.CreateErrorResult("Object already disposed");
                }

                foreach (var dataPoint in request.DataPointValues)
                {
                    if (dataPoint.DataPoint.DataPointAddress == "SetAcknowledged")
                    {
                        if (!SetAcknowledged(dataPoint, request.InitiatorUser))
                        {
                            return EndPointOperationResultHelper.CreateErrorResult("Set acknowledge failed");
                        }
                    }
                    else if (dataPoint.DataPoint.DataPointAddress == "ConfirmSystemErrors")
                    {
                        // The written value is not used; the call passes null to confirm the
                        // active errors.
                        m_DiagnosisAccess.ErrorLogItemManager.ConfirmActiveErrors(null);
                    }
                    else
                    {
                        return EndPointOperationResultHelper.CreateErrorResult($"Datapoint {dataPoint} not supported");
                    }
                }
                
            }

            // Reached only when every point was handled, and after the lock has been released.
            return EndPointOperationResultHelper.CreateSucceededResult();
        }

        /// <summary>
        /// As in ReadValues, an unsupported address adds a DataPointNotFound entry instead of
        /// failing the whole request.
        /// </summary>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            lock (this)
            {
                if (m_IsDisposing)
                {
                    return new EndPointReadDataTablesResult { Result = EndPointOperationResultHelper.CreateErrorResult("Object already disposed") };
                }

                var result = new List<EndPointDataTableValueResult>();

                foreach (var dataPoint in request.DataPoints)
                {
                    result.Add(GetDataPointResult(dataPoint));
                }

                var values = result.ToArray();

                return new EndPointReadDataTablesResult
                {
                    Result = EndPointOperationResultHelper.CreateSucceededResult(),
                    Values = values
                };
            }
        }

        /// <summary>
        /// Dispatches on an exact, case-sensitive comparison of the address.
        /// </summary>
        private EndPointDataTableValueResult GetDataPointResult(EndPointDataTableDataPoint dataPoint)
        {
            if (dataPoint.DataPointAddress == "ActualMessages")
            {
                return GetActualMessagesResult(dataPoint);
            }

            if (dataPoint.DataPointAddress == "ArchivedMessages")
            {
                return GetArchivedMessagesResult(dataPoint);
            }

            if (dataPoint.DataPointAddress == "ActualMessageIds")
            {
                return GetActualMessageIdsResult(dataPoint);
            }

            // unsupported data point
            return new EndPointDataTableValueResult
            {
                 AccessState = DataPointAccessState.DataPointNotFound,
            };
        }

        /// <summary>
        /// When the parameters produce no filters, the read goes to the latest-messages cache. Any
        /// filter switches to a direct archive query with its own modification id.
        /// </summary>
        private EndPointDataTableValueResult GetArchivedMessagesResult(EndPointDataTableDataPoint dataPoint)
        {
            ArchivedMessageFilter messageFilter = m_ArchivedMessageFilterCache.GetMessageFilter(dataPoint.Parameters);
            if (!messageFilter.HasFilters)
            {
                return GetArchivedLatestMessagesResult(dataPoint);
            }

            return GetArchivedFilteredMessagesResult(dataPoint, messageFilter);
        }

        /// <summary>
        /// If LastModificationId is empty or does not parse as a long, the cache receives null.
        /// Otherwise, for example, "42" is passed on as 42. NumberStyles.Any also accepts signs,
        /// separators and surrounding whitespace.
        /// </summary>
        private EndPointDataTableValueResult GetArchivedLatestMessagesResult(EndPointDataTableDataPoint dataPoint)
        {

            // Calculate modificationId to send it to the web client
            long? lastLongId = null;
            long parsedLong;
            if (!string.IsNullOrEmpty(dataPoint.LastModificationId)
                && long.TryParse(dataPoint.LastModificationId, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedLong))
            {
                lastLongId = parsedLong;
            }


            ReadMessagesResult result = m_ArchivedLatestMessagesCache.ReadMessages(lastLongId);
            // A null result from the cache becomes an Error access state with no table.
            if (result == null)
            {
                return new EndPointDataTableValueResult { AccessState = DataPointAccessState.Error };
            }

            // Rows stay null when the cache returns no row list. The modification id stays null
            // when the result has no LastLongId, and the cache's own ModificationType is passed
            // through.
            return new EndPointDataTableValueResult
            {
                AccessState = DataPointAccessState.Valid,
                DataTable = new EndPointDataTable
                {
                    Rows = result.DataTableRows?.Select(a => a.Row).ToArray(),
                },
                ModificationId = result.LastLongId?.ToString(CultureInfo.InvariantCulture),
                ModificationType = result.ModificationType
            };
        }

        private EndPointDataTableValueResult GetArchivedFilteredMessagesResult(EndPointDataTableDataPoint dataPoint, [NotNull] ArchivedMessageFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // The id starts with the filter's Id. When there is no date filter, or the range ends
            // or starts after the current UTC time, new messages can still fall into the range, so
            // the actual-messages counter is appended. Example: filter Id 7 with counter 120 gives
            // "7_120", while a range lying wholly in the past gives just "7".
            string modificationId = filter.Id.ToString(CultureInfo.InvariantCulture);
            if (filter.DateTimeFilter == null     
                || filter.DateTimeFilter.ToUtc > DateTime.UtcNow                            // The filter time range is "today"/"now" to the future  --> append the actual modification counter
                || filter.DateTimeFilter.FromUtc > DateTime.UtcNow)                         // The filter time range is completely in the future! --> append the actual modification counter
            {
                modificationId += "_" + m_ActualMessages.GetModificationCounter().ToString(CultureInfo.InvariantCulture);
            }

            // An unchanged id returns no table, and the client keeps the rows it already has.
            if (dataPoint.LastModificationId == modificationId)
            {
                return new EndPointDataTableValueResult
                {
                    AccessState = DataPointAccessState.Valid,
                    DataTable = null, //no update
                    ModificationId = dataPoint.LastModificationId,
                    ModificationType = EndPointDataTableModificationType.NoModifications
                };
            }

            // Reads at most MaxReadRowsCount rows; a null list maps to an Error access state.
            List<DataTableRowHolder> data = m_SqliteArchiveReader.ReadMessages(filter, m_SqliteArchiveContext.MaxReadRowsCount);
            if (data == null)
            {
                return new EndPointDataTableValueResult { AccessState = DataPointAccessState.Error };
            }

            // Reset tells the client to replace its whole table with these rows.
            return new EndPointDataTableValueResult
            {
                AccessState = DataPointAccessState.Valid,
                DataTable = new EndPointDataTable { Rows = data.Select(a => a.Row).ToArray() },
                ModificationId = modificationId,
                ModificationType = EndPointDataTableModificationType.Reset
            };
        }

        /// <summary>
        /// The id is the bare counter with no filter part, since this table is never filtered.
        /// </summary>
        private EndPointDataTableValueResult GetActualMessageIdsResult(EndPointDataTableDataPoint dataPoint)
        {
            string actualFilterModificationId = m_ActualMessages.GetModificationCounter().ToString(CultureInfo.InvariantCulture);
            if (dataPoint.LastModificationId == actualFilterModificationId)
            {
                // no changes, return result without updated data
                return new EndPointDataTableValueResult
                {
                    AccessState = DataPointAccessState.Valid,
                    DataTable = null, //no update
                    ModificationId = actualFilterModificationId,
                    ModificationType = EndPointDataTableModificationType.NoModifications
                };
            }

            // Lists the id of every message in the collection, pending or not, with each id as a
            // one-column row.
            EndPointDataTableRow[] actualMessageIds = m_ActualMessages.GetGlobalActualMessagesList()
                                                                     .Select(a => new[] {a.MessageId.ToString(CultureInfo.InvariantCulture)})
                                                                     .ToList()
                                                                     .Select(a => new EndPointDataTableRow {Items = a})
                                                                     .ToArray();

            return new EndPointDataTableValueResult
            {
                AccessState = DataPointAccessState.Valid,
                DataTable = new EndPointDataTable {Rows = actualMessageIds},
                ModificationId = actualFilterModificationId,
                ModificationType = EndPointDataTableModificationType.Reset
            };
        }

        private EndPointDataTableValueResult GetActualMessagesResult(EndPointDataTableDataPoint dataPoint)
        {
            // A missing ClassFilter or GroupFilter parameter, or a null parameter list, passes
            // null to the filter cache.
            ActualMessageFilter actualFilter = m_ActualMessageFilterCache.GetMessageFilter(dataPoint.Parameters.GetParameterOrNull("ClassFilter")?.Value,
                                                                                            dataPoint.Parameters.GetParameterOrNull("GroupFilter")?.Value);
            
            long currentModificationCounter = m_ActualMessages.GetModificationCounter();
            // Example: filter Id 3 and counter 57 give "3,57". A change of filter or collection
            // makes the client's id differ and forces a Reset.
            string actualModificationId = BuildActualModificationId(actualFilter.Id, currentModificationCounter);
            
            if (dataPoint.LastModificationId == actualModificationId)
            {
                // no changes, return result without updated data
                return new EndPointDataTableValueResult
                {
                    AccessState = DataPointAccessState.Valid,
                    DataTable = null, //no update
                    ModificationId = actualModificationId,
                    ModificationType = EndPointDataTableModificationType.NoModifications
                };

            }

            // Only pending messages that match the filter are sent. A message whose
            // GetTableRowData returns null is skipped.
            EndPointDataTableRow[] actualMessages = m_ActualMessages.GetGlobalActualMessagesList()
                                                                    .Where(a => a.IsPending)
                                                                    .Where(b => actualFilter.IsMatching(b))
                                                                    .Select(a => a.GetTableRowData())
                                                                    .Where(a => a != null)
                                                                    .ToList()
                                                                    .Select(a => new EndPointDataTableRow {Items = a})
                                                                    .ToArray();

            return new EndPointDataTableValueResult
            {
                AccessState = DataPointAccessState.Valid,
                DataTable = new EndPointDataTable { Rows = actualMessages },
                ModificationId = actualModificationId,
                ModificationType = EndPointDataTableModificationType.Reset
            };
        }

        /// <summary>
        /// This format uses a comma, while filtered archive reads use an underscore, so ids from
        /// the two tables have different forms.
        /// </summary>
        private string BuildActualModificationId(int actualFilterId, long currentModificationCounter)
        {
            return actualFilterId.ToString(CultureInfo.InvariantCulture) + "," + currentModificationCounter.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: "1,4" parses to [1, 4], and " 1, 4 " also works because the integer style
        /// allows surrounding whitespace. An empty part such as in "1,,4", a non-numeric part or a
        /// null value throws. The exception is traced and false is returned, which stops
        /// WriteValues with an error.
        /// </summary>
        private bool SetAcknowledged(NamedDataPointValue dataPoint, string acknowledgedBy)
        {
            try
            {
                // To support multiple message ids at once, "," is used to separate multiple ids (e.g. "1,4" for acknowledge ids 1 and 4)
                long[] messageIds = dataPoint.Value.Split(',').Select(a => long.Parse(a, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();
                // Exceptions thrown while acknowledging are caught by the same handler.
                m_ActualMessages.TryAcknowlegeMessages(messageIds, acknowledgedBy, m_DiagnosisAccess);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call creates a new ConnectionAccess over the one shared selector.
        /// </summary>
        ConnectionAccess IConnectionAccessFactory.Create()
        {
            return new ConnectionAccess(m_ConnectionSelector);
        }

        /// <summary>
        /// Raised by the archive context and run without taking the instance lock. It closes the
        /// selector's connections.
        /// </summary>
        private void M_SqliteArchiveContext_ForceReleaseConnectionsRequested(object sender, EventArgs e)
        {
            m_ConnectionSelector.ForceClose();
        }
    }
}
