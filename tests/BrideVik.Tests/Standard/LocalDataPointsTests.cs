/*
 * Checks that a retentive local data point is written through the data point cache and kept in a
 * SQLite file, which a later LocalDataPointPersistenceStorage on the same directory loads again,
 * including a value that was set before that load finished.
 */
using System.IO;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class LocalDataPointsTests
    {
        /// <summary>
        /// Builds the end point Local with one read-write point Speed whose initial value is 5 and
        /// whose value is retained in SQLite.
        /// </summary>
        internal static EndPointAdapterData CreateLocalEndPoint()
        {
            var retentive = new LocalDataPointInfo { InitValue = "5", PersistenceType = LocalDataPointPersistenceType.RetentiveInSqlLiteDatabase };
            return new EndPointAdapterData
            {
                Name = "Local",
                EndPointType = EndPointType.LocalDataPoints,
                DataPoints = new[]
                {
                    new DataPointData { Name = "Speed", Type = DataPointDataType.ReadWrite, AdditionalInfo = retentive },
                },
            };
        }

        [Fact]
        public async System.Threading.Tasks.Task ValueIsWrittenThroughTheCacheAndKeptInSqlite()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory));
            var cache = StandardTestEndPoint.CreateCache(directory, CreateLocalEndPoint(), storage, new GlobalScriptFunctionData[0], new DiagnosisAccess(), out var endPoint);

            // Unknown names are answered per entry: the unknown point gets a failed access state
            // while Speed in the same call still succeeds with its initial value.
            var initial = new SpecificSimpleValueTagServiceAccess(cache).ReadValues(new[] { "Local.Speed", "Local.Unknown" });
            Assert.Equal(AccessState.Succeeded, initial[0].AccessState);
            Assert.Equal("5", initial[0].Value);
            Assert.NotEqual(AccessState.Succeeded, initial[1].AccessState);

            var written = cache.WriteValues(new[] { "Local.Speed" }, new[] { "42" }, DataPointAccessContext.GlobalContext);
            Assert.Equal(SetControlValuesResult.Success, written.ResultType);
            Assert.Equal("42", new SpecificSimpleValueTagServiceAccess(cache).ReadValues(new[] { "Local.Speed" })[0].Value);

            // Cache and end point go first, then the storage is awaited, so the written value is
            // in the file before the file check and the reload.
            cache.Dispose();
            endPoint.Dispose();
            await storage.DisposeAsync();
            Assert.NotEmpty(Directory.GetFiles(directory, "*.sqlite"));

            // A new storage on the same directory loads the retained value.
            var reloaded = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory));
            var info = new LocalDataPointInfo { InitValue = "5", PersistenceType = LocalDataPointPersistenceType.RetentiveInSqlLiteDatabase };
            StatusValue value = null;
            // The reloaded storage loads asynchronously, so GetValue is retried up to 20 times
            // until it succeeds; 42 instead of the initial value 5 proves the value came from the
            // file.
            for (int i = 0; i < 20 && value?.AccessState != AccessState.Succeeded; i++)
                value = reloaded.GetValue("Local.Speed", info);
            Assert.Equal("42", value.Value);
            reloaded.Dispose();

            // A value set while the file is still loading replaces the stored row, so the next start reads it.
            var early = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory));
            early.SetValue("Local.Speed", "43");
            StandardTestEndPoint.WaitUntil(() => early.GetValue("Local.Speed", info).AccessState == AccessState.Succeeded);
            early.Dispose();
            // Each attempt opens and disposes its own storage, so the check waits until a fresh
            // start reads 43.
            StandardTestEndPoint.WaitUntil(() => { using (var next = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory))) return next.GetValue("Local.Speed", info).Value == "43"; });
        }
    }
}
