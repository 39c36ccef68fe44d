/*
 * Runs one message through the message system end points, wired the way the service wires them: a
 * local Alarm point raises message 100 of class 7, which is acknowledged and then goes. The test
 * checks the SQLite archive rows, the monthly CSV file, the email to the granted role and the
 * modification ids of the archived messages table. Archive reads go through the container's
 * ArchivedMessages data point, and writes go through the cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;
using BrideVik.ApplicationServer.Standard.RecipeHandling;
using BrideVik.ApplicationServer.Standard.SystemEndPointAdapters;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class MessagesTests
    {
        /// <summary>
        /// Prefix of the system message data points; names are built as this prefix, a dot and the
        /// point, such as ArchivedMessages or SetAcknowledged.
        /// </summary>
        private const string MessagesEndPoint = "AEA19C6D-830E-4BE0-A413-D9AB94CD48EB";

        /// <summary>
        /// Gives the container a provider without a recipe manager.
        /// </summary>
        private sealed class NoRecipes : IRecipeManagerProvider
        {
            public IRecipeManager RecipeManager => null;
        }

        /// <summary>
        /// Reads the whole archive table filtered by message class and returns each row as its item
        /// array.
        /// </summary>
        private static string[][] ReadArchive(IDataTableEndPointAccess messages, string classFilter) =>
            Read(messages, new[] { new NamedValueParameter { Name = "ClassFilter", Value = classFilter } }, null).DataTable.Rows.Select(a => a.Items).ToArray();

        /// <summary>
        /// Without lastModificationId the full table is read; with one, the result reports what
        /// changed since then. Asserts that the call succeeds and returns exactly one valid value.
        /// </summary>
        private static EndPointDataTableValueResult Read(IDataTableEndPointAccess messages, NamedValueParameter[] parameters, string lastModificationId)
        {
            var request = new EndPointReadDataTablesRequest
            {
                DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = "ArchivedMessages", Parameters = parameters, LastModificationId = lastModificationId } },
            };
            var result = messages.ReadDataTables(request);
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            var value = result.Values.Single();
            Assert.Equal(DataPointAccessState.Valid, value.AccessState);
            return value;
        }

        [Fact]
        public void MessageIsRaisedAcknowledgedArchivedAndMailedToItsRole()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var data = StandardTestEndPoint.CreateLocalData("Alarm", "0");
            // Active while Local.Alarm equals 1 numerically. The archive logs arrival,
            // acknowledgement and going, so one raise with acknowledge and reset gives 3 archive
            // rows; the CSV logs arrival and going, which is 2 lines after the header; email is
            // sent only on arrival.
            var message = new MessageData
            {
                Id = "M1", MessageId = 100, MessageClassId = 7, TextId = "T1", TextDescription = new StatusImageLabelTextDescription(), DataPoint = "Local.Alarm",
                IsActiveCondition = ConditionType.Equal, CompareType = ConditionCompareType.Numeric, Parameter1 = "1", EvaluationRateInSeconds = 1,
                AcknowledgeType = MessageAcknowledgeType.SingleAck,
                ArchiveLogEvents = MessageLogEvents.Arrived | MessageLogEvents.Acknowledged | MessageLogEvents.Gone,
                CsvLogEvents = MessageLogEvents.Arrived | MessageLogEvents.Gone,
                EmailLogEvents = MessageLogEvents.Arrived,
            };
            var systemArchive = new MessageArchive { Name = "{1F746605-77A5-4D61-926A-E251036C231B}", FileInterval = MessageArchiveFileInterval.Monthly };
            // Takes only class 7 and writes three columns, which gives the header checked below.
            var csvArchive = new MessageArchive
            {
                Name = "Alarms", FileInterval = MessageArchiveFileInterval.Monthly, MessageFilter = new MessageFilterDescription { FilteredMessageClassIds = new long[] { 7 } },
                Columns = new[] { MessageTableColumnType.TimeStamp, MessageTableColumnType.MessageNumber, MessageTableColumnType.MessageState },
            };
            var messagesData = new MessagesData { Messages = new[] { message }, SystemArchive = systemArchive, CsvFileArchives = new[] { csvArchive } };
            // Only the role Operator is granted message M1; the email context receives this list
            // along with the recipients.
            var granted = new[] { new AccessProtectedObjectData { ObjectScope = AccessProtectedObjectScope.Alarms, ObjectId = "M1", GrantedRoles = new[] { "Operator" } } };
            // Maps message 100 to the displayed number 12 that appears in the CSV rows.
            var presentationData = new PresentationData { LanguageTexts = new[] { new LanguageTextData { LanguageId = "en-US", LanguageName = "English", Texts = new[] { new TextDescription { TextId = "T1", DisplayText = "Pressure too high" } } } },
                MessagesDisplayConfiguration = new MessagesDisplayConfigurationData { Messages = new[] { new MessageDisplayDescription { MessageId = 100, Number = 12, MessageTextId = "T1" } } },
            };
            var textService = new TextService(new SpecificTextServiceSupport((Dispatcher)null), ApplicationServerStandardUtilities.GetTextLanguageSources(), "en-us", false);

            using (var smtp = new SmtpStandIn())
            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var emailSettings = new EmailSettings
                {
                    SmtpHost = "127.0.0.1", SmtpPort = smtp.Port, SmtpUserName = "gateway", SmtpPassword = "secret", SenderEmailAddress = "gateway@example.com",
                    EmailRecipients = new[] { new EmailRecipient { EmailAddress = "operator@example.com", UserRole = "Operator" }, new EmailRecipient { EmailAddress = "guest@example.com", UserRole = "Guest" } },
                };
                var diagnosis = new DiagnosisAccess();
                // As EndPointAccessService: contexts, system end points, cache over both, start.
                var archiveContext = new SqliteArchiveContext(Path.Combine(directory, "MessageArchives"), 5000, systemArchive);
                var csvContext = new CsvFilesArchiveContext(Path.Combine(directory, "CsvFiles"), messagesData.CsvFileArchives, "en-US", presentationData, textService);
                var emailContext = new EmailDispatcherContext(emailSettings, "en-US", "Gateway1", "App1", presentationData, textService, granted);
                var container = new SystemEndPointAdapterContainer(archiveContext, csvContext, emailContext, new PushNotificationContext(granted), messagesData, new NoRecipes(), diagnosis);
                var adapter = ManagedEndPointAccessBase.CreateAndInitializeInternalAdapterOrNull(data, diagnosis, storage);
                var endPoint = new StandardTestEndPoint(data, Path.Combine(directory, "Sessions"), diagnosis, adapter);
                // Local and system data points share one dictionary keyed by unique name;
                // ToDictionary throws if a name occurs twice.
                var infos = data.DataPoints.Select(a => new DataPointInfo(data, a, endPoint, false)).Concat(container.CreateSystemDataPointInfos()).ToDictionary(a => a.UniqueDataPointName);
                var cache = new SimpleValueDataPointCache(new[] { endPoint }, infos, new GlobalScriptFunctionData[0], diagnosis);
                // Start comes after the cache because it takes the cache's script data point
                // context.
                container.Start(cache.ScriptDataPointContext, messagesData, infos);
                var messages = (IDataTableEndPointAccess)infos[MessagesEndPoint + ".ArchivedMessages"].ManagedEndPointAccess;

                cache.WriteValues(new[] { "Local.Alarm" }, new[] { "1" }, DataPointAccessContext.GlobalContext);
                StandardTestEndPoint.WaitUntil(() => ReadArchive(messages, "7").Length == 1);

                // The message id 100 written to SetAcknowledged acknowledges the active message;
                // then Alarm 0 makes it go, which gives the third archive row.
                var acknowledged = cache.WriteValues(new[] { MessagesEndPoint + ".SetAcknowledged" }, new[] { "100" }, DataPointAccessContext.GlobalContext);
                Assert.Equal(SetControlValuesResult.Success, acknowledged.ResultType);
                cache.WriteValues(new[] { "Local.Alarm" }, new[] { "0" }, DataPointAccessContext.GlobalContext);
                StandardTestEndPoint.WaitUntil(() => ReadArchive(messages, "7").Length == 3, () => string.Join(" | ", ReadArchive(messages, "7").Select(r => string.Join(";", r))));
                // Class 8 has no message, so the filter leaves nothing.
                Assert.Empty(ReadArchive(messages, "8"));
                // The archive file is named by the UTC year and month, and the CSV file below by
                // local time.
                Assert.Single(Directory.GetFiles(archiveContext.MessageArchivesDirectory, DateTime.UtcNow.ToString("yyyy_MM") + "_Messages.sqlite"));

                string csvFile = Path.Combine(csvContext.CsvFilesDirectory, DateTime.Now.ToString("yyyy_MM") + "_Alarms.csv");
                // The three lines are the header and the rows for arrived and gone; the second
                // lambda lists the files and the CSV text.
                StandardTestEndPoint.WaitUntil(() => File.Exists(csvFile) && File.ReadAllLines(csvFile).Length == 3, () => string.Join(" | ", Directory.GetFiles(directory, "*", SearchOption.AllDirectories)) + (File.Exists(csvFile) ? File.ReadAllText(csvFile) : ""));
                Assert.Equal("Time stamp,Message number,State", File.ReadAllLines(csvFile)[0]);
                Assert.EndsWith(",12,Active", File.ReadAllLines(csvFile)[1]);

                StandardTestEndPoint.WaitUntil(() => { lock (smtp.Mails) return smtp.Mails.Count > 0; });
                // The pause lets a second mail arrive if one were sent, so Single also checks that
                // only one mail went out.
                System.Threading.Thread.Sleep(500);
                var mail = smtp.Mails.Single();
                // Item1 holds the recipients: the Operator recipient is mailed and the Guest one
                // is not, as only Operator is granted M1.
                Assert.Contains("operator@example.com", mail.Item1);
                Assert.DoesNotContain("guest@example.com", mail.Item1);

                // Without a filter: the latest rows and their id, then only what is archived after that id.
                var latest = Read(messages, null, null);
                Assert.Equal(3, latest.DataTable.Rows.Length);
                Assert.Equal(EndPointDataTableModificationType.NoModifications, Read(messages, null, latest.ModificationId).ModificationType);
                // Raising the alarm again archives one new arrived row, which is the only row
                // returned after the saved id.
                cache.WriteValues(new[] { "Local.Alarm" }, new[] { "1" }, DataPointAccessContext.GlobalContext);
                StandardTestEndPoint.WaitUntil(() => Read(messages, null, latest.ModificationId).DataTable.Rows.Length == 1);
                Assert.Equal(EndPointDataTableModificationType.NewRowsAppended, Read(messages, null, latest.ModificationId).ModificationType);

                // The container is disposed before the cache and end point; the storage and the
                // SMTP receiver close with their using blocks.
                container.Dispose();
                cache.Dispose();
                endPoint.Dispose();
            }
        }
    }
}
