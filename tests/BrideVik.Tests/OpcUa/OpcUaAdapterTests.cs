/*
 * Starts an OPC UA server on a fixed local port with three variables under Plant/Tank1, one of
 * which keeps history. It then drives the OPC UA adapter against that server. The tests cover
 * reads, writes and an unknown node; reading the history as a data table and then only the rows
 * added since; and connecting to a port with no server. Each test gets a new server and a new
 * adapter service, and Dispose stops the server before disposing the service.
 */
using System;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using Opc.UaFx;
using Xunit;

namespace BrideVik.Tests.OpcUa
{
    public class OpcUaAdapterTests : IDisposable
    {
        private const string AdapterGuid = "5B0E2C71-8F3A-4D6B-9C2E-41A7D3F0B6E8";
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private IEndPointAccessAdapter CreateAccessAdapter() => LaidOutAdapters.Load(m_Service, AdapterGuid).CreateEndPointAccessAdapter();

        /// <summary>
        /// The fixed port relies on xUnit running the tests of one class one after another, because
        /// every constructor starts a server on it.
        /// </summary>
        private const string ServerAddress = "opc.tcp://127.0.0.1:48401";
        private readonly OpcNodeSpace m_Server;

        public OpcUaAdapterTests()
        {
            m_Server = OpcNodeSpace.Start(ServerAddress);
            m_Server.AddVariable("Plant/Tank1/Level", OpcDataType.Double, 12.5);
            m_Server.AddVariable("Plant/Tank1/Running", OpcDataType.Boolean, true);
            // Temperature keeps history: 20.0 at first, then 21.5 and 22.0. The last sample is set
            // one tick later so the two samples have distinct timestamps.
            m_Server.AddVariable("Plant/Tank1/Temperature", OpcDataType.Double, 20.0, withHistory: true);
            m_Server.SetValue("Plant/Tank1/Temperature", 21.5, DateTime.UtcNow);
            m_Server.SetValue("Plant/Tank1/Temperature", 22.0, DateTime.UtcNow.AddTicks(1));
        }

        public void Dispose()
        {
            m_Server.Stop();
            m_Service.Dispose();
        }

        private IEndPointAccessAdapter CreateConnectedAdapter(string address = ServerAddress)
        {
            var access = CreateAccessAdapter();
            // DisplayName addressing lets data points be given as display-name paths such as
            // Plant/Tank1/Level.
            access.Initialize(address, new[] { new OnlineNamedParameter("NodeAddressingMode", "DisplayName"), new OnlineNamedParameter("Timeout", "2000") });
            return access;
        }

        private static EndPointDataPoint Dp(string address) => new EndPointDataPoint { DataPointAddress = address };

        [Fact]
        public void ReadsWritesAndReportsUnknownNode()
        {
            var access = CreateConnectedAdapter();
            Assert.True(access.Connect().IsSucceeded);

            // The second path is written in lower case and still resolves, so name matching
            // ignores case. Its boolean true comes back as "1".
            var read = access.ReadValues(new EndPointReadValuesRequest { LanguageId = "en", DataPoints = new[] { Dp("Plant/Tank1/Level"), Dp("plant/tank1/running"), Dp("Plant/Tank1/Nope") } });
            Assert.True(read.Result.IsSucceeded);
            Assert.Equal("12.5", read.Values[0].Value);
            Assert.Equal(DataPointAccessState.Valid, read.Values[0].AccessState);
            Assert.Equal("1", read.Values[1].Value);
            Assert.Equal(DataPointAccessState.Error, read.Values[2].AccessState);
            Assert.Contains("Plant/Tank1/Nope", read.Values[2].ErrorMessage);

            // Writes accept the same text forms, so "0" sets Running to false.
            var write = access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Plant/Tank1/Level"), Value = "42.25" }, new NamedDataPointValue { DataPoint = Dp("Plant/Tank1/Running"), Value = "0" } } });
            Assert.True(write.IsSucceeded, write.ErrorMessage);
            Assert.Equal(42.25, m_Server.GetValue("Plant/Tank1/Level"));
            Assert.Equal(false, m_Server.GetValue("Plant/Tank1/Running"));

            // A value that cannot be parsed as a number makes the write fail.
            var badWrite = access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Plant/Tank1/Level"), Value = "abc" } } });
            Assert.False(badWrite.IsSucceeded);
            access.Disconnect();
        }

        [Fact]
        public void ReadsHistoryAsDataTableThenOnlyNewRows()
        {
            var access = CreateConnectedAdapter();
            Assert.True(access.Connect().IsSucceeded);
            // Data table reads are a separate service that the access adapter provides through
            // IServiceProvider.
            var tables = (IDataTableEndPointAccess)((IServiceProvider)access).GetService(typeof(IDataTableEndPointAccess));

            var first = tables.ReadDataTables(new EndPointReadDataTablesRequest { DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = "Plant/Tank1/Temperature" } } });
            Assert.True(first.Result.IsSucceeded);
            var table = first.Values[0];
            Assert.Equal(DataPointAccessState.Valid, table.AccessState);
            // Without a LastModificationId, the first read returns the full history as a Reset.
            // The three samples come in time order, formatted without a trailing .0.
            Assert.Equal(EndPointDataTableModificationType.Reset, table.ModificationType);
            Assert.Equal(new[] { "20", "21.5", "22" }, table.DataTable.Rows.Select(a => a.Items[1]).ToArray());

            m_Server.SetValue("Plant/Tank1/Temperature", 23.5, DateTime.UtcNow);
            // Passing the previous ModificationId asks only for rows after it. So only the 23.5
            // sample comes back, marked NewRowsAppended.
            var next = tables.ReadDataTables(new EndPointReadDataTablesRequest { DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = "Plant/Tank1/Temperature", LastModificationId = table.ModificationId } } });
            Assert.Equal(EndPointDataTableModificationType.NewRowsAppended, next.Values[0].ModificationType);
            Assert.Equal("23.5", next.Values[0].DataTable.Rows.Single().Items[1]);
        }

        [Fact]
        public void ConnectFailsWithoutServer()
        {
            // Port 48499 has no server, so Connect fails and a read made afterwards also reports
            // failure.
            var access = CreateConnectedAdapter("opc.tcp://127.0.0.1:48499");
            var result = access.Connect();
            Assert.False(result.IsSucceeded);
            Assert.False(access.IsConnected);
            Assert.False(access.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Dp("Plant/Tank1/Level") } }).Result.IsSucceeded);
        }
    }
}
