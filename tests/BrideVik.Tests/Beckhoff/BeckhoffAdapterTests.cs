/*
 * Exercises the Beckhoff ADS adapter end to end. Each test registers a device at NetId, port 851,
 * with a fixed symbol table. It loads the adapter through an EndPointAdapterService over the
 * laid-out adapter folder, initializes it with port and timeout parameters, then connects, reads,
 * writes or reads data tables. The device's memory in index group Group is set and checked
 * directly with m_Plc.Write and m_Plc.Read, so the offsets given to AddSymbol must match the
 * offsets the tests use. Reads go through Read, which fails the test if the request as a whole
 * fails, so per-symbol errors show up only in the returned values.
 */
using System;
using System.Linq;
using System.Text;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using TwinCAT.Ads;
using Xunit;

namespace BrideVik.Tests.Beckhoff
{
    public class BeckhoffAdapterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own service, and
        /// Dispose releases it after that test.
        /// </summary>
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);
        /// <summary>
        /// Six-part AMS Net Id that Access uses by default and that the address check accepts
        /// without a feedback message.
        /// </summary>
        private const string NetId = "127.0.0.1.1.1";
        private const long Group = 0x4020;
        private readonly AdsDevice m_Plc;

        public BeckhoffAdapterTests()
        {
            // The stand-in PLC runtime at AMS Net Id 127.0.0.1.1.1, port 851, with its symbol table.
            m_Plc = AdsDevice.Add(NetId, 851);
            // Symbols must not overlap: bRun takes byte 0, nCount 2..3, nTotal 4..7, fTemp 8..11
            // and fExact 16..23, so the next free offset is 24.
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.bRun", "BOOL", AdsDatatypeId.ADST_BIT, 1, Group, 0));
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.nCount", "INT", AdsDatatypeId.ADST_INT16, 2, Group, 2));
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.nTotal", "DINT", AdsDatatypeId.ADST_INT32, 4, Group, 4));
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.fTemp", "REAL", AdsDatatypeId.ADST_REAL32, 4, Group, 8));
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.fExact", "LREAL", AdsDatatypeId.ADST_REAL64, 8, Group, 16));
            // STRING(20) takes 21 bytes, room for 20 characters plus a terminator, filling 24..44;
            // WSTRING(10) at 46 takes 22 bytes, 11 two-byte units, ending at 67.
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.sName", "STRING(20)", AdsDatatypeId.ADST_STRING, 21, Group, 24));
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.wsName", "WSTRING(10)", AdsDatatypeId.ADST_WSTRING, 22, Group, 46));
            // Four 2-byte INT elements indexed 1..4 occupy 68..75; element n sits at 68 + (n - 1)
            // * 2, so MAIN.aValues[3] is at 72.
            m_Plc.AddSymbol(new TcAdsSymbolInfo("MAIN.aValues", "ARRAY [1..4] OF INT", AdsDatatypeId.ADST_INT16, 8, Group, 68,
                new AdsDatatypeArrayInfo(1, 4)));
        }

        public void Dispose() => m_Service.Dispose();

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private LoadedEndPointAdapter Load() => LaidOutAdapters.Load(m_Service, "A97082D4-BF67-4439-819F-3DA0C61CEBC7");

        /// <summary>
        /// Each call loads the adapter again and creates a fresh access adapter; the IpPort value
        /// must match the 851 the device was added on, and another address gives an adapter with no
        /// device behind it.
        /// </summary>
        private IEndPointAccessAdapter Access(string address = NetId)
        {
            var access = Load().CreateEndPointAccessAdapter();
            access.Initialize(address, new[] { new OnlineNamedParameter("IpPort", "851"), new OnlineNamedParameter("TimeoutMilliseconds", "1000") });
            return access;
        }

        /// <summary>
        /// Only the request-level result is asserted here, so a failing single symbol still returns
        /// and its error is found in its own value.
        /// </summary>
        private static DataPointValueResult[] Read(IEndPointAccess access, params string[] symbols)
        {
            var result = access.ReadValues(new EndPointReadValuesRequest
            {
                LanguageId = "en",
                DataPoints = symbols.Select(a => new EndPointDataPoint { DataPointAddress = a }).ToArray()
            });
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            return result.Values;
        }

        /// <summary>
        /// Encodes text into a zero-filled buffer of the symbol's full size so the unused tail
        /// stays zero; CopyTo throws if the encoded text is longer than length. "Lüfter" in UTF-16
        /// fills 12 of the 22 bytes.
        /// </summary>
        private static byte[] Bytes(string text, int length, Encoding encoding)
        {
            var buffer = new byte[length];
            encoding.GetBytes(text).CopyTo(buffer, 0);
            return buffer;
        }

        [Fact]
        public void DescribesParametersAndChecksAmsNetId()
        {
            var loaded = Load();
            var support = loaded.EndPointAccessSupport;
            var feedback = new EnglishFeedback();
            // The access support lists exactly these three parameters in this order; Access passes
            // only the first two.
            Assert.Equal(new[] { "IpPort", "TimeoutMilliseconds", "RootSymbolName" },
                ((IParametersSupport)support).GetParameterDescriptions(feedback).Select(a => a.Name));
            Assert.Equal(DataPointIdentificationType.Name, support.GetDataPointIdentificationType());

            var addressSupport = loaded.AddressSupport;
            // A valid Net Id adds no feedback message, which the Assert.Empty below relies on.
            Assert.True(addressSupport.IsAddressOkay(feedback, NetId));
            Assert.Empty(feedback.Messages);
            // Each refused address adds one message to the same feedback object: four parts, a
            // last part of 255 and a non-numeric part give three messages in total.
            Assert.False(addressSupport.IsAddressOkay(feedback, "127.0.0.1"));
            Assert.False(addressSupport.IsAddressOkay(feedback, "127.0.0.1.1.255"));
            Assert.False(addressSupport.IsAddressOkay(feedback, "127.0.0.1.1.x"));
            Assert.Equal(3, feedback.Messages.Count());
        }

        [Fact]
        public void ReadsAndWritesValuesOfEachType()
        {
            // Raw values go straight into device memory at each symbol's offset before connecting,
            // so the first read shows what the adapter decodes from bytes it did not write itself.
            m_Plc.Write(Group, 0, new byte[] { 1 });
            m_Plc.Write(Group, 2, BitConverter.GetBytes((short)-1234));
            m_Plc.Write(Group, 4, BitConverter.GetBytes(70000));
            m_Plc.Write(Group, 8, BitConverter.GetBytes(1.5f));
            m_Plc.Write(Group, 16, BitConverter.GetBytes(0.125));
            m_Plc.Write(Group, 24, Bytes("Pump 1", 21, Encoding.ASCII));
            m_Plc.Write(Group, 46, Bytes("Lüfter", 22, Encoding.Unicode));
            // Elements 1..4 hold the 2-byte values 1, 2, 3 and 4, so MAIN.aValues[3] reads "3".
            m_Plc.Write(Group, 68, new byte[] { 1, 0, 2, 0, 3, 0, 4, 0 });

            var access = Access();
            var connect = access.Connect();
            Assert.True(connect.IsSucceeded, connect.ErrorMessage);
            Assert.True(access.IsConnected);

            var symbols = new[] { "MAIN.bRun", "MAIN.nCount", "MAIN.nTotal", "MAIN.fTemp", "MAIN.fExact", "MAIN.sName", "MAIN.wsName", "MAIN.aValues[3]" };
            // Values come back in request order; the BOOL reads as "1", and the array element is
            // addressed by its declared index 3, not a zero-based one.
            Assert.Equal(new[] { "1", "-1234", "70000", "1.5", "0.125", "Pump 1", "Lüfter", "3" }, Read(access, symbols).Select(a => a.Value));

            var write = access.WriteValues(new EndPointWriteValuesRequest
            {
                DataPointValues = symbols.Zip(new[] { "0", "42", "-5", "2.25", "-0.5", "Valve", "Tür", "9" },
                    (a, b) => new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = a }, Value = b }).ToArray()
            });
            Assert.True(write.IsSucceeded, write.ErrorMessage);
            // Checks device memory directly: nCount at offset 2 now holds 42, and array element 3
            // at 68 + 2 * 2 = 72 holds 9.
            Assert.Equal(42, BitConverter.ToInt16(m_Plc.Read(Group, 2, 2), 0));
            Assert.Equal(9, BitConverter.ToInt16(m_Plc.Read(Group, 72, 2), 0));
            // A second read through the adapter must return exactly the written texts, including
            // the umlaut in the WSTRING.
            Assert.Equal(new[] { "0", "42", "-5", "2.25", "-0.5", "Valve", "Tür", "9" }, Read(access, symbols).Select(a => a.Value));
            Assert.True(access.Disconnect().IsSucceeded);
            Assert.False(access.IsConnected);
        }

        [Fact]
        public void ReadsArraysAndBitsAsDataTables()
        {
            // nTotal = 5 is binary 101, so as a table it yields one row per set bit, 0 and 2.
            m_Plc.Write(Group, 4, BitConverter.GetBytes(5));
            m_Plc.Write(Group, 68, new byte[] { 10, 0, 20, 0, 30, 0, 40, 0 });
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);
            // The data table interface is reached by asking the access adapter as an
            // IServiceProvider, not by casting it.
            var tables = (IDataTableEndPointAccess)((IServiceProvider)access).GetService(typeof(IDataTableEndPointAccess));

            // Only the array entry carries a LastModificationId: null asks for the full table,
            // while the id from an earlier result asks only for changes since then.
            EndPointReadDataTablesResult Request(string lastArrayId) => tables.ReadDataTables(new EndPointReadDataTablesRequest
            {
                DataPoints = new[]
                {
                    new EndPointDataTableDataPoint { DataPointAddress = "MAIN.aValues", LastModificationId = lastArrayId },
                    new EndPointDataTableDataPoint { DataPointAddress = "MAIN.nTotal" }
                }
            });
            var result = Request(null);
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            Assert.Equal(new[] { "10", "20", "30", "40" }, result.Values[0].DataTable.Rows.Select(a => a.Items[0]));
            // A first read with no modification id comes back as Reset, meaning the table is given
            // in full.
            Assert.Equal(EndPointDataTableModificationType.Reset, result.Values[0].ModificationType);
            Assert.Equal(new[] { "0", "2" }, result.Values[1].DataTable.Rows.Select(a => a.Items[0]));

            // Device memory has not changed, so the same id yields NoModifications and no table at
            // all.
            var unchanged = Request(result.Values[0].ModificationId);
            Assert.Equal(EndPointDataTableModificationType.NoModifications, unchanged.Values[0].ModificationType);
            Assert.Null(unchanged.Values[0].DataTable);
        }

        [Fact]
        public void UnknownSymbolAndMissingTargetGiveErrors()
        {
            var access = Access();
            Assert.True(access.Connect().IsSucceeded);
            // One bad symbol does not fail the whole read: Read's success assert still passes, and
            // each error sits in its own value.
            var values = Read(access, "MAIN.nCount", "MAIN.nMissing", "MAIN.aValues[9]");
            Assert.Equal(DataPointAccessState.Valid, values[0].AccessState);
            Assert.Equal(DataPointAccessState.Error, values[1].AccessState);
            Assert.Equal("Symbol not found", values[1].ErrorMessage);
            // Index 9 lies outside the declared 1..4 and gives an Error state; its message is not
            // checked.
            Assert.Equal(DataPointAccessState.Error, values[2].AccessState);
            var write = access.WriteValues(new EndPointWriteValuesRequest
            {
                DataPointValues = new[] { new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = "MAIN.nMissing" }, Value = "1" } }
            });
            // Unlike the read, a write with an unknown symbol fails as a whole and carries that
            // symbol's error message.
            Assert.False(write.IsSucceeded);
            Assert.Equal("Symbol not found", write.ErrorMessage);

            // No device was added at this Net Id, so connecting has nothing to reach and fails.
            var noTarget = Access("127.0.0.1.1.2");
            Assert.False(noTarget.Connect().IsSucceeded);
        }
    }
}
