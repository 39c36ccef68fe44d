/*
 * Exercises the Windows application adapter end to end against an in-process ApplicationDataPoints
 * that serves a per-test channel. xUnit builds a new instance for each test, so every test gets a
 * fresh channel name and its own three registered data points, and Dispose tears both the
 * application and the adapter service down. The adapter is loaded through EndPointAdapterService
 * and initialized with the channel name. Tests read and write values, read a table, and check that
 * connecting to an unserved channel fails.
 */
using System;
using System.Linq;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library;
using Xunit;

namespace BrideVik.Tests.WindowsApplication
{
    /// <summary>
    /// The library hosted as a customer program hosts it, read through the adapter over net.tcp.
    /// </summary>
    public class WindowsApplicationAdapterTests : IDisposable
    {
        /// <summary>
        /// Passed to LaidOutAdapters.Load to select which adapter in the folder is created.
        /// </summary>
        private const string AdapterGuid = "8E4D2B6A-1C3F-4A5E-9B7D-0F2E4C6A8B1D";
        private readonly EndPointAdapterService m_Service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);

        // Loads the adapter the way the service does: EndPointAdapterService over the laid-out folder.
        private IEndPointAccessAdapter CreateAccessAdapter() => LaidOutAdapters.Load(m_Service, AdapterGuid).CreateEndPointAccessAdapter();

        /// <summary>
        /// A new GUID suffix for each instance keeps one test from reaching another test's
        /// application.
        /// </summary>
        private readonly string m_Channel = "Test" + Guid.NewGuid().ToString("N");
        private readonly ApplicationDataPoints m_Application;

        public WindowsApplicationAdapterTests()
        {
            m_Application = new ApplicationDataPoints(m_Channel);
            // Speed is read-write; Name below is read-only, which is why the write to Name is
            // expected to fail.
            m_Application.RegisterNumericDataPoint("Speed", DataPointAccessMode.ReadAndWrite, 12.5, forceGlobal: true);
            m_Application.RegisterTextDataPoint("Name", DataPointAccessMode.Read, "Pump 1");
            // Log starts with two rows of two cells each.
            m_Application.RegisterDataTableDataPoint("Log", DataPointAccessMode.Read, new[] { new[] { "08:00", "on" }, new[] { "09:00", "off" } });
        }

        public void Dispose()
        {
            m_Application.Dispose();
            m_Service.Dispose();
        }

        private IEndPointAccessAdapter CreateAdapter(string channel)
        {
            var access = CreateAccessAdapter();
            // ChannelName decides which application the adapter connects to; the timeout is passed
            // as text like every other parameter.
            access.Initialize("localhost", new[] { new OnlineNamedParameter("ChannelName", channel), new OnlineNamedParameter("TimeoutMilliseconds", "5000") });
            return access;
        }

        private static EndPointDataPoint Dp(string address) => new EndPointDataPoint { DataPointAddress = address };

        [Fact]
        public void ReadsWritesAndReadsTablesFromTheApplication()
        {
            var access = CreateAdapter(m_Channel);
            var connect = access.Connect();
            Assert.True(connect.IsSucceeded, connect.ErrorMessage);

            // Unknown is never registered, yet the overall result still succeeds; the miss shows
            // up only as that value's DataPointNotFound state.
            var read = access.ReadValues(new EndPointReadValuesRequest { LanguageId = "en", DataPoints = new[] { Dp("Speed"), Dp("Name"), Dp("Unknown") } });
            Assert.True(read.Result.IsSucceeded, read.Result.ErrorMessage);
            // Values come back as text, so the numeric 12.5 arrives as "12.5".
            Assert.Equal("12.5", read.Values[0].Value);
            Assert.Equal("Pump 1", read.Values[1].Value);
            Assert.Equal(DataPointAccessState.DataPointNotFound, read.Values[2].AccessState);

            // The value "20" is written as text and read back from the application as the number
            // 20.0.
            Assert.True(access.WriteValues(new EndPointWriteValuesRequest { LanguageId = "en", DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Speed"), Value = "20" } } }).IsSucceeded);
            Assert.Equal(20.0, m_Application.GetNumericValue("Speed"));
            Assert.False(access.WriteValues(new EndPointWriteValuesRequest { LanguageId = "en", DataPointValues = new[] { new NamedDataPointValue { DataPoint = Dp("Name"), Value = "x" } } }).IsSucceeded);

            // Table access lives behind IDataTableEndPointAccess, so the adapter is cast to it.
            // The first read reports the whole table as Reset, with rows kept in registration
            // order.
            var tables = ((IDataTableEndPointAccess)access).ReadDataTables(new EndPointReadDataTablesRequest { LanguageId = "en", DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = "Log" } } });
            Assert.True(tables.Result.IsSucceeded, tables.Result.ErrorMessage);
            Assert.Equal(EndPointDataTableModificationType.Reset, tables.Values[0].ModificationType);
            Assert.Equal(new[] { "09:00", "off" }, tables.Values[0].DataTable.Rows[1].Items);
            access.Disconnect();
        }

        [Fact]
        public void AddedColumnsBecomeRows()
        {
            // Each array holds one column: the first supplies the first cell of every new row, the
            // second the second cell. The rows ("10:00","on") and ("11:00","off") follow the two
            // registered rows, giving 4 rows with the first new one at index 2.
            m_Application.AddDataTableRows("Log", new[] { "10:00", "11:00" }, new[] { "on", "off" }, 10);
            var rows = m_Application.GetDataTableValue("Log");
            Assert.Equal(4, rows.Length);
            Assert.Equal(new[] { "10:00", "on" }, rows[2]);
        }

        [Fact]
        public void ConnectFailsWhenNoApplicationServesTheChannel()
        {
            // No application serves this channel, so Connect fails, and a read after the failed
            // connect fails as a whole.
            var access = CreateAdapter("NoSuchChannel");
            Assert.False(access.Connect().IsSucceeded);
            Assert.False(access.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { Dp("Speed") } }).Result.IsSucceeded);
        }
    }
}
