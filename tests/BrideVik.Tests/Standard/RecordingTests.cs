/*
 * Checks data point recordings across their life: a table recording and a CSV recording filled
 * from a local data point, then saved and reloaded. It also checks the on-disk persistence:
 * finding a file past an unreadable neighbour, and keeping or tolerating sub-second timestamps.
 * The first test builds the local endpoint, the cache and then GlobalActionsManager, whose
 * recorder reads values through the cache-backed access. It disposes the actions before the cache
 * and endpoint. A new DataPointValueRecorder that reads no live values then reopens the saved
 * recording, so anything it returns came from the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.GlobalActions;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class RecordingTests
    {
        [Fact]
        public void DataPointIsRecordedIntoTableAndCsvFile()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var data = StandardTestEndPoint.CreateLocalData("Speed", "7");
            // PersistenceId names the saved recording. The one-second interval keeps each
            // WaitUntil below short.
            var recording = new DataPointRecordingData { RecordingDataPoint = "Local.Speed", PersistenceId = "SpeedLog1", RecordingIntervalInSeconds = 1, MaxCacheSize = 100 };
            // The Table data point carries the recording as AdditionalInfo, which makes
            // Local.SpeedLog the recording data point.
            data.DataPoints = data.DataPoints.Concat(new[] { new DataPointData { Name = "SpeedLog", Type = DataPointDataType.Table, AdditionalInfo = recording } }).ToArray();
            var csv = new CsvFileDataPointRecordingData
            {
                Name = "Speeds",
                FileInterval = MessageArchiveFileInterval.Monthly,
                RecordingIntervalInMilliseconds = 1000,
                Columns = new[] { new CsvFileDataPointRecordingColumnData { Name = "Speed", DataPoint = "Local.Speed" } },
            };
            var endPointAccessData = new EndPointAccessData { Adapters = new[] { data } };
            var persistence = new RecordingPersistenceSupport(Path.Combine(directory, "Recordings"));
            var csvContext = new CsvFilesDataPointRecordingContext(Path.Combine(directory, "CsvRecordings"));

            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var diagnosis = new DiagnosisAccess();
                var cache = StandardTestEndPoint.CreateCache(directory, data, storage, new GlobalScriptFunctionData[0], diagnosis, out var endPoint);
                var access = new SpecificSimpleValueTagServiceAccess(cache);
                // The recording feature is reported only after the actions manager exists, as the
                // following assertion confirms.
                Assert.False(diagnosis.GetConfiguredFeatures().HasFlag(ConfiguredFeatureTypes.DataPointRecordings));
                var actions = new GlobalActionsManager(new GlobalActionsData { CsvFileRecordings = new[] { csv } }, access, endPointAccessData, persistence, csvContext, diagnosis);
                var recorder = actions.DataPointValueRecorder;
                Assert.True(diagnosis.GetConfiguredFeatures().HasFlag(ConfiguredFeatureTypes.DataPointRecordings));
                Assert.Equal("Local.SpeedLog", recorder.GetRecordingDataPoints().Single().FullName);

                // Waits for the first recorded row, from the initial 7, before writing. The 8 then
                // arrives as a later row instead of racing the recording start.
                StandardTestEndPoint.WaitUntil(() => recorder.GetDataTableValue("Local.SpeedLog", null)?.DataTable?.Any() == true);
                access.WriteValues(new[] { "Local.Speed" }, new[] { "8" });
                StandardTestEndPoint.WaitUntil(() => recorder.GetDataTableValue("Local.SpeedLog", null).DataTable.Any(row => row.Contains("8")));

                string csvFile = null;
                StandardTestEndPoint.WaitUntil(() =>
                {
                    // Something may precede Speeds.csv in the file name, hence the wildcard. The
                    // directory is checked first because it may not exist until the first write.
                    csvFile = Directory.Exists(csvContext.CsvFilesDirectory) ? Directory.GetFiles(csvContext.CsvFilesDirectory, "*Speeds.csv").SingleOrDefault() : null;
                    return csvFile != null && File.ReadAllText(csvFile).Contains("8");
                });
                var lines = File.ReadAllLines(csvFile);
                // The header is Timestamp followed by one column per configured column name, here
                // Speed.
                Assert.Equal("Timestamp,Speed", lines[0]);
                Assert.Contains(lines.Skip(1), line => line.EndsWith(",8"));

                // The recorder is not necessarily disposed at once, so the test waits for
                // IsDisposed before disposing the cache it reads from.
                actions.Dispose();
                StandardTestEndPoint.WaitUntil(() => recorder.IsDisposed);
                cache.Dispose();
                endPoint.Dispose();
            }

            // The saved (signed) recording is loaded again by a new recorder.
            var again = new DataPointValueRecorder(endPointAccessData, new NoValues(), null, persistence, csvContext, new CsvFileDataPointRecordingData[0]);
            again.GetRawData("Local.SpeedLog", out var startedOn, out var rows);
            Assert.NotNull(startedOn);
            Assert.Contains(rows, row => row.Value == "8");
            again.Dispose();
        }

        [Fact]
        public void SavedRecordingIsFoundAgainPastAnUnreadableFile()
        {
            string directory = Path.Combine(StandardTestEndPoint.NewDirectory(), "Recordings");
            var startedOn = new DateTime(2024, 3, 5, 10, 11, 12, DateTimeKind.Utc);
            var first = new RecordingDataPointPersistence(directory, "SpeedLog", "SpeedLog1", "Local.SpeedLog", null, "Local.SpeedLog");
            // Saves one row and the recording start time, which fixes first.FilePath for the loop
            // below.
            first.Save(new[] { new RecordingDataTableRow(startedOn, "7") }, startedOn);
            // An empty (unreadable) file listed ahead of the saved one.
            for (int i = 0; Directory.GetFiles(directory, "*.xml")[0] == first.FilePath; i++)
                File.WriteAllText(Path.Combine(directory, i + ".xml"), "");

            var again = new RecordingDataPointPersistence(directory, "SpeedLog", "SpeedLog1", "Local.SpeedLog", null, "Local.SpeedLog");
            // The same FilePath shows the new instance located the existing file rather than
            // starting a new one.
            Assert.Equal(first.FilePath, again.FilePath);
            Assert.Equal("7", again.Load().Records.Single().Value);
        }

        [Fact]
        public void SavedRecordingKeepsMillisecondsAndOldFilesStillLoad()
        {
            string directory = Path.Combine(StandardTestEndPoint.NewDirectory(), "Recordings");
            var startedOn = new DateTime(2024, 3, 5, 10, 11, 12, 345, DateTimeKind.Utc);
            var persistence = new RecordingDataPointPersistence(directory, "SpeedLog", "SpeedLog1", "Local.SpeedLog", null, "Local.SpeedLog");
            // The second row is 400 ms after the first, so both timestamps compare equal only if
            // milliseconds survive the round trip.
            persistence.Save(new[] { new RecordingDataTableRow(startedOn, "7"), new RecordingDataTableRow(startedOn.AddMilliseconds(400), "8") }, startedOn);
            var loaded = persistence.Load();
            Assert.Equal(startedOn, loaded.RecordingStartedOn);
            Assert.Equal(new[] { startedOn, startedOn.AddMilliseconds(400) }, loaded.Records.Select(a => a.TimeStampUtc));

            // A file written with whole seconds only still loads.
            var doc = new XmlDocument();
            // Timestamps in this file carry whole seconds only.
            doc.LoadXml("<Recordings fullDataPointName=\"Local.OldLog\" persistenceId=\"OldLog1\" recordingStartedOnUtc=\"03/05/2024 10:11:12\"><Recording timeStampUtc=\"03/05/2024 10:11:13\" value=\"5\" /></Recordings>");
            // Signed so it is loaded the same way as a file the persistence wrote itself.
            doc.SignXml();
            // The OldLog_ prefix matches the name the persistence below is created with.
            doc.Save(Path.Combine(directory, "OldLog_A1B2C3.xml"));
            var old = new RecordingDataPointPersistence(directory, "OldLog", "OldLog1", "Local.OldLog", null, "Local.OldLog").Load();
            Assert.Equal(new DateTime(2024, 3, 5, 10, 11, 12, DateTimeKind.Utc), old.RecordingStartedOn);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 11, 13, DateTimeKind.Utc), old.Records.Single().TimeStampUtc);
        }

        /// <summary>
        /// Stub value access: each read yields NotAvailable, one result per requested name, and
        /// each write fails.
        /// </summary>
        private sealed class NoValues : ISimpleDataPointValueAccess
        {
            public StatusValue[] ReadValues(string[] dataPoints) => dataPoints.Select(a => new StatusValue { AccessState = AccessState.NotAvailable }).ToArray();

            public SetValuesResult WriteValues(string[] dataPointNames, string[] newValues) => new SetValuesResult { ResultType = SetControlValuesResult.Error };
        }
    }
}
