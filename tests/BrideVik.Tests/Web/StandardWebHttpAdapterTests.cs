/*
 * Drives the standard web HTTP adapter, loaded by its GUID from the laid-out adapter folder,
 * against WebEndPointServer on loopback. Each test connects in a different way: the custom
 * protocol under the panel namespace, a wrong namespace, a conventional collective read of one
 * JSON document, and conventional access with one URL per data point. xUnit builds a new class
 * instance for each test, so every test gets its own server and adapter service, and Dispose shuts
 * both down.
 */
using System;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Xunit;

namespace BrideVik.Tests.Web
{
    public class StandardWebHttpAdapterTests : IDisposable
    {
        private const string AdapterGuid = "C3F1A9D2-6B4E-4F0A-8E7D-2A5B9C1D3E4F";
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private IEndPointAccessAdapter CreateAccessAdapter() => LaidOutAdapters.Load(m_Service, AdapterGuid).CreateEndPointAccessAdapter();

        /// <summary>
        /// Created together with the test class, so its port is known before any adapter connects.
        /// </summary>
        private readonly WebEndPointServer m_Server = new WebEndPointServer();

        public void Dispose()
        {
            m_Server.Dispose();
            m_Service.Dispose();
        }

        private IEndPointAccessAdapter Connect(params OnlineNamedParameter[] parameters)
        {
            var access = CreateAccessAdapter();
            // The caller's parameters come first, then Port and a 3000 ms time-out are appended
            // for every connection made this way.
            access.Initialize("127.0.0.1", parameters.Concat(new[] { new OnlineNamedParameter("Port", m_Server.Port.ToString()), new OnlineNamedParameter("TimeoutMilliseconds", "3000") }).ToArray());
            var result = access.Connect();
            // Connect must succeed here, and the adapter's error message is shown if it does not.
            Assert.True(result.IsSucceeded, result.ErrorMessage);
            return access;
        }

        private static EndPointDataPoint Dp(string address) => new EndPointDataPoint { DataPointAddress = address };

        private static EndPointReadDataTablesRequest TableRequest(string address) =>
            new EndPointReadDataTablesRequest { DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = address } } };

        [Fact]
        public void CustomProtocolReadsWritesAndReadsTables()
        {
            var access = Connect(new OnlineNamedParameter("OperationMode", "Custom"), new OnlineNamedParameter("HttpNamespace", "panel"));

            // Speed holds 12.5 in the server's Values; the server answers Unknown with AccessState
            // 1, which the adapter reports as DataPointNotFound.
            var read = access.ReadValues(new EndPointReadValuesRequest { LanguageId = "en", DataPoints = new[] { Dp("Speed"), Dp("Unknown") } });
            Assert.True(read.Result.IsSucceeded, read.Result.ErrorMessage);
            Assert.Equal("12.5", read.Values[0].Value);
            Assert.Equal(DataPointAccessState.DataPointNotFound, read.Values[1].AccessState);

            // The write reaches the server's dictionary; a write naming an unknown point makes the
            // server answer false, and the adapter then reports failure.
            Assert.True(access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Speed"), Value = "20" } } }).IsSucceeded);
            Assert.Equal("20", m_Server.Values["Speed"]);
            Assert.False(access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Unknown"), Value = "1" } } }).IsSucceeded);

            // The data table interface is reached through IServiceProvider here and through a
            // direct cast in the conventional test, so both ways are exercised.
            var tables = ((IDataTableEndPointAccess)((IServiceProvider)access).GetService(typeof(IDataTableEndPointAccess))).ReadDataTables(TableRequest("Log"));
            Assert.True(tables.Result.IsSucceeded, tables.Result.ErrorMessage);
            // Row 1 is the server's second fixed row, 09:00 and off.
            Assert.Equal(new[] { "09:00", "off" }, tables.Values[0].DataTable.Rows[1].Items);
        }

        [Fact]
        public void CustomProtocolWrongNamespaceGivesActionNotFound()
        {
            // Connects without Connect's 3000 ms time-out and with namespace wrong; outside
            // panel/, the server answers 404 unless the path is empty, data.json or a key under
            // machine, and the adapter's error then names ActionNotFound.
            var access = CreateAccessAdapter();
            access.Initialize("127.0.0.1", new[] { new OnlineNamedParameter("Port", m_Server.Port.ToString()), new OnlineNamedParameter("HttpNamespace", "wrong") });
            var result = access.Connect();
            Assert.False(result.IsSucceeded);
            Assert.Contains("ActionNotFound", result.ErrorMessage);
        }

        [Fact]
        public void ConventionalCollectiveReadReadsJsonPathsAndTables()
        {
            // The collective read fetches data.json; dotted addresses pick values inside it, the
            // boolean true comes back as 1, and a missing key comes back as DataPointNotFound.
            var access = Connect(new OnlineNamedParameter("OperationMode", "Conventional"), new OnlineNamedParameter("ReadPathExtension", "data.json"));

            var read = access.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Dp("machine.speed"), Dp("machine.on"), Dp("machine.nope") } });
            Assert.True(read.Result.IsSucceeded, read.Result.ErrorMessage);
            Assert.Equal("12.5", read.Values[0].Value);
            Assert.Equal("1", read.Values[1].Value);
            Assert.Equal(DataPointAccessState.DataPointNotFound, read.Values[2].AccessState);

            // machine.log is an array of objects, and each object becomes a row of its values, so
            // row 1 is b and 2.
            var tables = ((IDataTableEndPointAccess)access).ReadDataTables(TableRequest("machine.log"));
            Assert.Equal(new[] { "b", "2" }, tables.Values[0].DataTable.Rows[1].Items);
            // Writing in this mode fails, while the next test writes through one URL per point
            // against the same kind of server.
            Assert.False(access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("machine.speed"), Value = "1" } } }).IsSucceeded);
        }

        [Fact]
        public void ConventionalDataPointUrlWritesAndReadsOneUrlPerPoint()
        {
            var access = Connect(new OnlineNamedParameter("OperationMode", "Conventional"), new OnlineNamedParameter("AccessType", "DataPointUrl"));

            // The server's JSON branch replaces machine.speed with the speed property of the
            // request body, and the read that follows returns it as 13.
            var write = access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("name=speed;type=Numeric"), Value = "13" } } });
            Assert.True(write.IsSucceeded, write.ErrorMessage);
            // nope is not a key under machine, so the server answers 404 and the point comes back
            // as DataPointNotFound.
            var read = access.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Dp("speed"), Dp("nope") } });
            Assert.Equal("13", read.Values[0].Value);
            Assert.Equal(DataPointAccessState.DataPointNotFound, read.Values[1].AccessState);
        }
    }
}
