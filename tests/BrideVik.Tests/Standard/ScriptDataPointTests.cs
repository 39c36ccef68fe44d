/*
 * Checks script data points layered on local data points. Read scripts compute a value from
 * Local.Speed, and write scripts turn a written value into a new Local.Speed through an out
 * parameter. A global function is shared with the scripts by name. Four script points cover a
 * get-and-set pair, a read script that fails, a read script ending in a line comment, and a
 * set-only script with the Any value type. The assertions assume Local.Speed reads 5 at first, as
 * the Commented point's plain return shows.
 */
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class ScriptDataPointTests
    {
        /// <summary>
        /// Binds Local.Speed to the script variable speed; the access type decides whether a script
        /// only reads it or may assign it, and the value type defaults to Double.
        /// </summary>
        private static ScriptDataPointParameterInfo Speed(DataPointDataType accessType, SourceValueType type = SourceValueType.Double) =>
            new ScriptDataPointParameterInfo { DataPoint = "Local.Speed", AccessType = accessType, SourceValueType = type, MappedName = "speed" };

        [Fact]
        public void ScriptReadsAndWritesThroughItsParameters()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var data = LocalDataPointsTests.CreateLocalEndPoint();
            // Doubled reads as twice(speed) through the global function, and a write sets speed to
            // half the written value, so writing 30 stores 15 and reading back gives 30 again.
            var script = new ScriptDataPointInfo
            {
                SourceValueType = SourceValueType.Double,
                Type = ScriptDataPointType.GetSetScript,
                ReadScript = new ScriptFunctionInfo { InParameters = new[] { Speed(DataPointDataType.Read) }, OutParameters = new ScriptDataPointParameterInfo[0], Script = "return twice(speed);" },
                // The out parameter is written back to Local.Speed.
                WriteScript = new ScriptFunctionInfo { InParameters = new ScriptDataPointParameterInfo[0], OutParameters = new[] { Speed(DataPointDataType.ReadWrite) }, Script = "speed = writeValue / 2;" },
            };
            // Calls a function that no global defines, so reading Broken does not succeed, while
            // the other points in the same ReadValues call still do.
            var broken = new ScriptDataPointInfo
            {
                SourceValueType = SourceValueType.Double,
                Type = ScriptDataPointType.GetScript,
                ReadScript = new ScriptFunctionInfo { InParameters = new[] { Speed(DataPointDataType.Read) }, OutParameters = new ScriptDataPointParameterInfo[0], Script = "return undefinedFunction(speed);" },
            };
            // A read script may end with a line comment.
            var commented = new ScriptDataPointInfo
            {
                SourceValueType = SourceValueType.Double,
                Type = ScriptDataPointType.GetScript,
                ReadScript = new ScriptFunctionInfo { InParameters = new[] { Speed(DataPointDataType.Read) }, OutParameters = new ScriptDataPointParameterInfo[0], Script = "return speed; // unchanged" },
            };
            // Any: a number reaches the script as a number, other text as text.
            var any = new ScriptDataPointInfo
            {
                SourceValueType = SourceValueType.Any,
                Type = ScriptDataPointType.SetScript,
                WriteScript = new ScriptFunctionInfo { InParameters = new ScriptDataPointParameterInfo[0], OutParameters = new[] { Speed(DataPointDataType.ReadWrite, SourceValueType.Any) }, Script = "speed = writeValue + 1;" },
            };
            // Appends the four script points to the local end point's existing points, so they are
            // addressed as Local.Doubled, Local.Broken and so on.
            data.DataPoints = new List<DataPointData>(data.DataPoints)
            {
                new DataPointData { Name = "Doubled", Type = DataPointDataType.ReadWrite, AdditionalInfo = script },
                new DataPointData { Name = "Broken", Type = DataPointDataType.Read, AdditionalInfo = broken },
                new DataPointData { Name = "PlusOne", Type = DataPointDataType.ReadWrite, AdditionalInfo = any },
                new DataPointData { Name = "Commented", Type = DataPointDataType.Read, AdditionalInfo = commented },
            }.ToArray();
            // The global function twice is handed to the cache and is called by name from the
            // Doubled read script.
            var globals = new[] { new GlobalScriptFunctionData { FunctionName = "twice", ScriptCode = "function twice(x) { return x * 2; }" } };

            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var cache = StandardTestEndPoint.CreateCache(directory, data, storage, globals, new DiagnosisAccess(), out var endPoint);
                var access = new SpecificSimpleValueTagServiceAccess(cache);

                // Reading three points in one call checks each result on its own: with speed at 5,
                // Doubled gives 10 and Commented gives 5.
                var read = access.ReadValues(new[] { "Local.Doubled", "Local.Broken", "Local.Commented" });
                Assert.Equal(AccessState.Succeeded, read[0].AccessState);
                // The result is compared as a number parsed with the invariant culture, so the way
                // the double is formatted does not matter.
                Assert.Equal(10d, double.Parse(read[0].Value, System.Globalization.CultureInfo.InvariantCulture));
                Assert.NotEqual(AccessState.Succeeded, read[1].AccessState);
                Assert.Equal(AccessState.Succeeded, read[2].AccessState);
                Assert.Equal("5", read[2].Value);

                // Writing 30 runs the write script: 30 / 2 = 15 goes to Local.Speed, and the next
                // read of Doubled recomputes twice(15) = 30.
                var written = access.WriteValues(new[] { "Local.Doubled" }, new[] { "30" });
                Assert.Equal(SetControlValuesResult.Success, written.ResultType);
                Assert.Equal("15", access.ReadValues(new[] { "Local.Speed" })[0].Value);
                Assert.Equal("30", access.ReadValues(new[] { "Local.Doubled" })[0].Value);

                // With Any, the text 41 reaches the script as a number, so 41 + 1 gives 42; the
                // text x stays a string, so + appends 1 and gives x1.
                Assert.Equal(SetControlValuesResult.Success, access.WriteValues(new[] { "Local.PlusOne" }, new[] { "41" }).ResultType);
                Assert.Equal("42", access.ReadValues(new[] { "Local.Speed" })[0].Value);
                access.WriteValues(new[] { "Local.PlusOne" }, new[] { "x" });
                Assert.Equal("x1", access.ReadValues(new[] { "Local.Speed" })[0].Value);

                // The cache is disposed before the end point, and both are disposed before the
                // storage closes at the end of the using block.
                cache.Dispose();
                endPoint.Dispose();
            }
        }
    }
}
