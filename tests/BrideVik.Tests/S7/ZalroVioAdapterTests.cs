using System;
using System.Linq;
using System.Text;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using S7.Net;
using Xunit;

namespace BrideVik.Tests.S7
{
    public class ZalroVioAdapterTests : IDisposable
    {
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);
        private const string Ip = "127.0.0.1";
        private readonly byte[] m_Db100;
        private readonly byte[] m_Markers;

        public ZalroVioAdapterTests()
        {
            // The stand-in S7-1200 at 127.0.0.1, rack 0, slot 1, with DB100 and the marker area.
            var plc = PlcDevice.Add(Ip, 0, 1);
            // DB100 holds 64 bytes, offsets 0 to 63. A DINT at offset 62 would need bytes 62 to
            // 65, which is why that address is expected to fail.
            m_Db100 = plc.AddArea(DataType.DataBlock, 100, 64);
            m_Markers = plc.AddArea(DataType.Memory, 0, 16);
        }

        public void Dispose() => m_Service.Dispose();

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private LoadedEndPointAdapter Load() => LaidOutAdapters.Load(m_Service, "AADA0337-6008-4561-9DD7-A69CB2A63177");

        /// <summary>
        /// Rack and slot default to the device's 0 and 1. Passing a different slot gives a
        /// connection that the device is expected to refuse.
        /// </summary>
        private IEndPointAccessAdapter Access(string rack = "0", string slot = "1")
        {
            var access = Load().CreateEndPointAccessAdapter();
            access.Initialize(Ip, new[]
            {
                new OnlineNamedParameter("PLC", "S71200"), new OnlineNamedParameter("RACK", rack),
                new OnlineNamedParameter("SLOT", slot), new OnlineNamedParameter("TIMEOUT", "1000")
            });
            return access;
        }

        /// <summary>
        /// Only the request as a whole is asserted to succeed. Errors for single points show up
        /// only in each value's AccessState.
        /// </summary>
        private static DataPointValueResult[] Read(IEndPointAccess access, params string[] addresses)
        {
            var result = access.ReadValues(new EndPointReadValuesRequest
            {
                LanguageId = "en",
                DataPoints = addresses.Select(a => new EndPointDataPoint { DataPointAddress = a }).ToArray()
            });
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            return result.Values;
        }

        private static EndPointOperationResult Write(IEndPointAccess access, string[] addresses, string[] values) =>
            access.WriteValues(new EndPointWriteValuesRequest
            {
                DataPointValues = addresses.Zip(values, (a, b) => new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = a }, Value = b }).ToArray()
            });

        // S7 memory is big-endian.
        private void Put(int offset, byte[] littleEndian) => Enumerable.Reverse(littleEndian).ToArray().CopyTo(m_Db100, offset);

        [Fact]
        public void DescribesParametersAndChecksAddresses()
        {
            var loaded = Load();
            var feedback = new EnglishFeedback();
            var support = loaded.EndPointAccessSupport;
            var parameters = ((IParametersSupport)support).GetParameterDescriptions(feedback).ToList();
            // The four parameters come in the same order that Initialize passes them, and PLC
            // offers a list of standard CPU types.
            Assert.Equal(new[] { "PLC", "RACK", "SLOT", "TIMEOUT" }, parameters.Select(a => a.Name));
            Assert.Contains(parameters[0].StandardValues, a => a.Value == "S71500");

            var addressSupport = loaded.AddressSupport;
            Assert.True(addressSupport.IsAddressOkay(feedback, Ip));
            Assert.False(addressSupport.IsAddressOkay(feedback, "PLC-1"));

            var dataPointSupport = loaded.DataPointSupport;
            Assert.True(dataPointSupport.IsAddressOkay(feedback, "DB100:1:INT"));
            Assert.True(dataPointSupport.IsAddressOkay(feedback, "M:3.2:BOOL"));
            Assert.False(dataPointSupport.IsAddressOkay(feedback, "DB100:1"));
            Assert.False(dataPointSupport.IsAddressOkay(feedback, "X:1:INT"));
            // A STRING of 250 characters exceeds the 200-byte limit, and the reason is reported
            // through the feedback object.
            Assert.False(dataPointSupport.IsAddressOkay(feedback, "DB100:1:STRING[250]"));
            Assert.Contains("The datatype size is too large. Maximum size is 200 bytes.", feedback.Messages);
        }

        [Fact]
        public void ConnectChecksRackAndSlot()
        {
            var wrongSlot = Access(slot: "2");
            Assert.False(wrongSlot.Connect().IsSucceeded);
            Assert.False(wrongSlot.IsConnected);
            var access = Access();
            var result = access.Connect();
            Assert.True(result.IsSucceeded, result.ErrorMessage);
            Assert.True(access.IsConnected);
        }

        [Fact]
        public void ReadsAndWritesValuesOfEachType()
        {
            // 0x04 is bit 2 of marker byte 3, which matches M:3.2:BOOL.
            m_Markers[3] = 0x04;
            Put(0, BitConverter.GetBytes((short)-1234));
            Put(2, BitConverter.GetBytes(70000));
            Put(6, BitConverter.GetBytes(1.5f));
            Put(10, BitConverter.GetBytes(0.125));
            // An S7 string starts with its maximum length (10) and its current length (4),
            // followed by the characters.
            new byte[] { 10, 4, (byte)'P', (byte)'u', (byte)'m', (byte)'p' }.CopyTo(m_Db100, 20);
            // These are four big-endian INTs, 1, 2, 3 and 4, from offset 40. Offset 44 holds the
            // third one, so DB100:44:INT reads 3.
            new byte[] { 0, 1, 0, 2, 0, 3, 0, 4 }.CopyTo(m_Db100, 40);
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);

            var addresses = new[] { "M:3.2:BOOL", "DB100:0:INT", "DB100:2:DINT", "DB100:6:REAL", "DB100:10:LREAL", "DB100:20:STRING[10]" };
            Assert.Equal(new[] { "1", "-1234", "70000", "1.5", "0.125", "Pump" }, Read(access, addresses).Select(a => a.Value));
            Assert.Equal("3", Read(access, "DB100:44:INT")[0].Value);

            var written = Write(access, addresses, new[] { "0", "42", "-5", "2.25", "-0.5", "Valve" });
            Assert.True(written.IsSucceeded, written.ErrorMessage);
            // 42 written as an INT is stored big-endian, as the bytes 0 and 42.
            Assert.Equal(new byte[] { 0, 42 }, m_Db100.Skip(0).Take(2));
            // Writing "Valve" keeps the maximum length of 10 and sets the current length to 5.
            Assert.Equal(new byte[] { 10, 5 }.Concat(Encoding.ASCII.GetBytes("Valve")), m_Db100.Skip(20).Take(7));
            Assert.Equal(new[] { "0", "42", "-5", "2.25", "-0.5", "Valve" }, Read(access, addresses).Select(a => a.Value));
            // Writing "0" to the BOOL cleared bit 2, which leaves marker byte 3 at zero.
            Assert.Equal(0, m_Markers[3]);

            // Arrays are read whole (see the data table test) but never written whole: the adapter refuses the value.
            Assert.Throws<NotSupportedException>(() => Write(access, new[] { "DB100:40:INT[4]" }, new[] { "1" }));
        }

        [Fact]
        public void WritesAdjacentValuesEachAtItsOwnAddress()
        {
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);

            var written = Write(access, new[] { "DB100:30:BYTE", "DB100:31:BYTE" }, new[] { "1", "2" });

            Assert.True(written.IsSucceeded, written.ErrorMessage);
            // Each byte lands at its own offset, so neither write overwrites the other.
            Assert.Equal(new byte[] { 1, 2 }, m_Db100.Skip(30).Take(2));
        }

        [Fact]
        public void ReadsArraysAndBitsAsDataTables()
        {
            new byte[] { 0, 10, 0, 20, 0, 30, 0, 40 }.CopyTo(m_Db100, 40);
            Put(2, BitConverter.GetBytes(5));
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);
            var tables = (IDataTableEndPointAccess)((IServiceProvider)access).GetService(typeof(IDataTableEndPointAccess));

            var result = tables.ReadDataTables(new EndPointReadDataTablesRequest
            {
                DataPoints = new[]
                {
                    new EndPointDataTableDataPoint { DataPointAddress = "DB100:40:INT[4]" },
                    new EndPointDataTableDataPoint { DataPointAddress = "DB100:2:DINT" }
                }
            });
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            // The INT[4] array gives one row per element, read big-endian from offset 40.
            Assert.Equal(new[] { "10", "20", "30", "40" }, result.Values[0].DataTable.Rows.Select(a => a.Items[0]));
            // The DINT 5 (binary 101) comes back as a table of its set bit positions, 0 and 2.
            Assert.Equal(new[] { "0", "2" }, result.Values[1].DataTable.Rows.Select(a => a.Items[0]));
        }

        [Fact]
        public void UnknownAddressGivesErrorResult()
        {
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);
            // DB999 does not exist on the device. Offset 62 runs past DB100's 64 bytes for a
            // 4-byte DINT, and the device has no Q area. Only the first address is valid.
            var values = Read(access, "DB100:0:INT", "DB999:0:INT", "DB100:62:DINT", "Q:0:INT");
            Assert.Equal(DataPointAccessState.Valid, values[0].AccessState);
            Assert.All(values.Skip(1), a => Assert.Equal(DataPointAccessState.Error, a.AccessState));
        }
    }
}
