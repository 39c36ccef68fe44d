/*
 * Checks that a GlobalActionsManager runs both kinds of trigger over local data points: a data
 * point condition that sets a constant, and a periodical copy from one point to another. The
 * manager reads and writes through an access over the same cache the test reads, so the values its
 * triggers set show up in the test's reads.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.GlobalActions;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class GlobalActionsTests
    {
        [Fact]
        public async System.Threading.Tasks.Task ActionsRunOnConditionAndPeriod()
        {
            string directory = StandardTestEndPoint.NewDirectory();
            var data = StandardTestEndPoint.CreateLocalData("Speed", "5", "Alarm", "0", "Copy", "0");
            // Fires when Local.Speed is numerically greater than 50 and then writes the constant 1
            // into Local.Alarm; with the start value 5 it stays inactive.
            var conditionTrigger = new TriggerData
            {
                Name = "SpeedTooHigh",
                TriggerType = TriggerType.DataPoint,
                DataPointConditionDataPoint = "Local.Speed",
                DataPointConditionType = ConditionType.GreaterThan,
                DataPointConditionCompareType = ConditionCompareType.Numeric,
                DataPointConditionParameter1 = "50",
                Actions = new[] { new TriggerActionData { ActionType = TriggerActionType.SetDataPoint, DestinationDataPoint = "Local.Alarm", SetDataPointConfigurationMode = ConfigurationMode.Constant, SourceConstantValue = "1" } },
            };
            // Every 100 ms copies the current value of Local.Speed into Local.Copy, so Copy
            // follows each write to Speed.
            var periodicalTrigger = new TriggerData
            {
                Name = "CopySpeed",
                TriggerType = TriggerType.Periodical,
                IntervalInMilliseconds = 100,
                Actions = new[] { new TriggerActionData { ActionType = TriggerActionType.SetDataPoint, DestinationDataPoint = "Local.Copy", SetDataPointConfigurationMode = ConfigurationMode.DataPoint, SourceDataPoint = "Local.Speed" } },
            };

            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var diagnosis = new DiagnosisAccess();
                var cache = StandardTestEndPoint.CreateCache(directory, data, storage, new GlobalScriptFunctionData[0], diagnosis, out var endPoint);
                var access = new SpecificSimpleValueTagServiceAccess(cache);
                var actions = new GlobalActionsManager(new GlobalActionsData { Triggers = new[] { conditionTrigger, periodicalTrigger } }, access,
                    new EndPointAccessData { Adapters = new[] { data } }, null, null, diagnosis);

                // Copy reaching 5 shows the periodical trigger has run; the pause then gives the
                // condition trigger time in which it must not fire, because 5 is not above 50.
                StandardTestEndPoint.WaitUntil(() => access.ReadValues(new[] { "Local.Copy" })[0].Value == "5");
                System.Threading.Thread.Sleep(1500);
                Assert.Equal("0", access.ReadValues(new[] { "Local.Alarm" })[0].Value);

                // 60 crosses the limit: Alarm must become 1 and, on a later period, Copy must
                // become 60.
                access.WriteValues(new[] { "Local.Speed" }, new[] { "60" });
                StandardTestEndPoint.WaitUntil(() => access.ReadValues(new[] { "Local.Alarm" })[0].Value == "1");
                StandardTestEndPoint.WaitUntil(() => access.ReadValues(new[] { "Local.Copy" })[0].Value == "60");

                // The manager is stopped and awaited before the cache and end point are disposed,
                // so its triggers finish while what they access still exists.
                actions.Dispose();
                await actions.WaitUntilFinishedTask;
                cache.Dispose();
                endPoint.Dispose();
            }
        }
    }
}
