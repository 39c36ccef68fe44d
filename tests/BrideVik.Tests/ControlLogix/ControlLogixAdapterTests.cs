/*
 * Tests the ControlLogix adapter against m_Device, which serves tags on a port that the adapter
 * gets through its Port parameter. Each test first defines tags with a CIP type code and raw
 * initial bytes. It then calls Connect, which loads the adapter through the EndPointAdapterService
 * and asserts the connection, and writes and reads by tag name. "Tag.n" names bit n of a tag.
 */
using System;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using ControlLogixDevice;
using Xunit;

namespace BrideVik.Tests.ControlLogix
{
    public class ControlLogixAdapterTests : IDisposable
    {
        /// <summary>
        /// Both fields are created anew for each test instance, and Dispose releases the service
        /// before the device.
        /// </summary>
        private readonly ControlLogixDeviceStandIn m_Device = new ControlLogixDeviceStandIn();
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);

        public void Dispose()
        {
            m_Service.Dispose();
            m_Device.Dispose();
        }

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private IEndPointAccessAdapter Connect()
        {
            var adapter = LaidOutAdapters.Load(m_Service, "1834ECC4-E6D3-4925-96F6-F5EC31E08271").CreateEndPointAccessAdapter();
            // Only the address and the device's own port are passed; the test fails here if
            // connecting does not succeed, so each test body starts connected.
            adapter.Initialize("127.0.0.1", new[] { new OnlineNamedParameter("Port", m_Device.Port.ToString()) });
            Assert.True(adapter.Connect().IsSucceeded);
            return adapter;
        }

        private static EndPointDataPoint Point(string tag) => new EndPointDataPoint { DataPointAddress = tag };

        /// <summary>
        /// Each row gives a type code, the tag size in bytes and a text that must survive a write
        /// followed by a read unchanged; 4000000000 and 18000000000000000000 exceed the signed 32-
        /// and 64-bit ranges.
        /// </summary>
        [Theory]
        [InlineData((ushort)0xC1, 1, "1")]
        [InlineData((ushort)0xC2, 1, "-5")]
        [InlineData((ushort)0xC3, 2, "-300")]
        [InlineData((ushort)0xC4, 4, "123456")]
        [InlineData((ushort)0xC5, 8, "-9000000000")]
        [InlineData((ushort)0xC6, 1, "200")]
        [InlineData((ushort)0xC7, 2, "60000")]
        [InlineData((ushort)0xC8, 4, "4000000000")]
        [InlineData((ushort)0xC9, 8, "18000000000000000000")]
        [InlineData((ushort)0xCA, 4, "1.5")]
        [InlineData((ushort)0xCB, 8, "2.25")]
        [InlineData((ushort)0xDA, 1, "abc")]
        [InlineData((ushort)0x2A0, 88, "Hello")]
        public void WritesAndReadsTagOfEachType(ushort cipType, int size, string value)
        {
            var initial = new byte[size];
            // Only the 0x2A0 tag starts with its first two bytes set; every other tag starts as
            // zeros of the given size.
            if (cipType == 0x2A0) { initial[0] = 0xCE; initial[1] = 0x0F; }
            m_Device.SetTag("Tag", cipType, initial);
            var adapter = Connect();

            var write = adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Point("Tag"), Value = value } } });
            var read = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Point("Tag") } });

            // Both calls run before the asserts, and the read is compared with the written text,
            // so any change on the round trip fails here.
            Assert.True(write.IsSucceeded, write.ErrorMessage);
            Assert.Equal(DataPointAccessState.Valid, read.Values[0].AccessState);
            Assert.Equal(value, read.Values[0].Value);
            adapter.Disconnect();
        }

        [Fact]
        public void StringLongerThanTheTagIsNotReportedAsWritten()
        {
            var initial = new byte[88];
            initial[0] = 0xCE; initial[1] = 0x0F;
            m_Device.SetTag("Text", 0x2A0, initial);
            var adapter = Connect();

            // 90 characters are more than the 88-byte tag can hold, and the write must then come
            // back as not succeeded.
            var write = adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Point("Text"), Value = new string('x', 90) } } });

            Assert.False(write.IsSucceeded);
        }

        [Fact]
        public void SetsAndReadsSingleBitOfDint()
        {
            // Flags starts at 1; setting bit 3 through "Flags.3" adds 8, so the whole tag then
            // reads 9 and the bit reads 1.
            m_Device.SetTag("Flags", 0xC4, BitConverter.GetBytes(1));
            var adapter = Connect();

            var write = adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Point("Flags.3"), Value = "1" } } });
            var read = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Point("Flags.3"), Point("Flags") } });

            Assert.True(write.IsSucceeded);
            Assert.Equal(new[] { "1", "9" }, read.Values.Select(v => v.Value));
        }

        [Fact]
        public void UnknownTagGivesErrorResult()
        {
            m_Device.SetTag("Known", 0xC4, BitConverter.GetBytes(7));
            var adapter = Connect();

            var read = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Point("Missing"), Point("Known") } });
            var write = adapter.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Point("Missing"), Value = "1" } } });

            // A missing tag makes only its own read entry an Error, and the known tag in the same
            // request still reads 7; the write with the missing tag fails as a whole.
            Assert.Equal(DataPointAccessState.Error, read.Values[0].AccessState);
            Assert.Equal("7", read.Values[1].Value);
            Assert.False(write.IsSucceeded);
        }
    }
}
