/*
 * Loads the Jetter adapter through the end point adapter service and connects it to 127.0.0.1. It
 * writes registers in several address forms and reads them back. A second test checks that an
 * unknown register and a different controller address give errors.
 */
using System;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using Xunit;

namespace BrideVik.Tests.Jetter
{
    public class JetterAdapterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own service, and Dispose disposes it after the test.
        /// </summary>
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);

        public void Dispose() => m_Service.Dispose();

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        // The stand-in controller lives in the adapter's Jet64AppDotNet, loaded once from that folder.
        private IEndPointAccessAdapter Connect(string address)
        {
            var adapter = LaidOutAdapters.Load(m_Service, "6CFE8442-E7D5-4E9A-B052-DA73D2BC3E90").CreateEndPointAccessAdapter();
            adapter.Initialize(address, new OnlineNamedParameter[0]);
            return adapter;
        }

        private static NamedDataPointValue Value(string address, string value) =>
            new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = address }, Value = value };

        [Fact]
        public void WritesAndReadsRegisterOfEachType()
        {
            var adapter = Connect("127.0.0.1");
            Assert.True(adapter.Connect().IsSucceeded);
            // Each address uses a different suffix form after the register number. The values are
            // read back in the same order.
            var values = new[] { Value("1000", "-42"), Value("1001:REAL", "2.5"), Value("1002.3", "1"), Value("1003:STRING", "Jetter"), Value("1004:f0.5:DINT", "21") };

            var write = adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = values });
            // After the five written points, register 1002 is read whole. Writing 1 to 1002.3 sets
            // bit 3, so with the register starting at zero it reads 8 (2 to the power 3).
            var read = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = values.Select(v => v.DataPoint).Append(new EndPointDataPoint { DataPointAddress = "1002" }).ToArray() });

            Assert.True(write.IsSucceeded, write.ErrorMessage);
            Assert.Equal(new[] { "-42", "2.5", "1", "Jetter", "21", "8" }, read.Values.Select(v => v.Value));
        }

        [Fact]
        public void UnknownRegisterOrControllerGivesError()
        {
            var adapter = Connect("127.0.0.1");
            Assert.True(adapter.Connect().IsSucceeded);

            var read = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { new EndPointDataPoint { DataPointAddress = "99999999" } } });

            // A register number outside the controller gives a value that is not Valid, and
            // writing to it fails.
            Assert.NotEqual(DataPointAccessState.Valid, read.Values[0].AccessState);
            Assert.False(adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { Value("99999999", "1") } }).IsSucceeded);
            Assert.False(Connect("127.0.0.2").Connect().IsSucceeded);
        }
    }
}
