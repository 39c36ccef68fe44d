/*
 * Tests the Modbus end point adapter as loaded by EndPointAdapterService from the laid-out
 * adapters folder. The adapter talks TCP to an in-process ModbusTcpDevice whose registers, coils
 * and inputs the tests set and inspect directly. xUnit makes a new class instance for each test,
 * so each test gets its own device, disposed afterwards, while the loaded adapter is shared
 * through a static Lazy. Connect builds and connects an access adapter, Read sends addresses of
 * the form area:register:type, and Values turns results into strings. Beyond reads and writes, the
 * tests cover errors that keep or drop the connection, data tables, address checks and the
 * parameter dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using ModbusDevice;
using Xunit;

namespace BrideVik.Tests.Modbus
{
    public class ModbusAdapterTests : IDisposable
    {
        /// <summary>
        /// A fresh device per test instance means register values set in one test never reach
        /// another.
        /// </summary>
        private readonly ModbusTcpDevice m_Device = new ModbusTcpDevice();

        public void Dispose() => m_Device.Dispose();

        // Loaded once through the host, as the service does: it scans "EndPoint Adapters" for descriptors.
        private static readonly Lazy<LoadedEndPointAdapter> s_Loaded = new Lazy<LoadedEndPointAdapter>(() =>
        {
            // The service is disposed as soon as the adapter is loaded; all tests then use the
            // loaded adapter without it.
            using (var service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false))
                return service.GetLoadedEndPointAdapter(service.LoadAdapterDescriptionFromDirectory(Path.Combine(LaidOutAdapters.Folder, "Modbus")), null);
        });

        private static IEndPointAccessAdapter Connect(int port, int timeout = 1000)
        {
            var access = s_Loaded.Value.CreateEndPointAccessAdapter();
            access.Initialize("127.0.0.1", new[]
            {
                new OnlineNamedParameter("CommunicationType", "Tcp"),
                new OnlineNamedParameter("TcpPort", port.ToString()),
                new OnlineNamedParameter("TcpTimeoutInMilliseconds", timeout.ToString())
            });
            var result = access.Connect();
            // A failed connect stops the test here and shows the adapter's error message.
            Assert.True(result.IsSucceeded, result.ErrorMessage);
            return access;
        }

        /// <summary>
        /// Builds one request with a data point for each address, in the given order, asking for
        /// English.
        /// </summary>
        private static EndPointReadValuesResult Read(IEndPointAccess access, params string[] addresses) =>
            access.ReadValues(new EndPointReadValuesRequest
            {
                LanguageId = "en",
                DataPoints = addresses.Select(a => new EndPointDataPoint { DataPointAddress = a }).ToArray()
            });

        private static string[] Values(EndPointReadValuesResult result)
        {
            Assert.True(result.Result.IsSucceeded, result.Result.ErrorMessage);
            // The overall result must succeed. Each returned value whose state is not Valid
            // becomes "error", so tests compare positional string arrays.
            return result.Values.Select(a => a.AccessState == DataPointAccessState.Valid ? a.Value : "error").ToArray();
        }

        [Fact]
        public void ReadsHoldingAndInputRegistersCoilsAndInputs()
        {
            m_Device.HoldingRegisters[10] = 1234;
            // Registers 12 and 13 together hold the DINT read below. With 12 as the high word,
            // 1·65536 + 2 = 65538.
            m_Device.HoldingRegisters[12] = 0x0001;
            m_Device.HoldingRegisters[13] = 0x0002;
            m_Device.InputRegisters[20] = 4321;
            m_Device.Coils[3] = true;
            m_Device.DiscreteInputs[4] = true;
            Assert.Equal(EndPointAdapterAvailabilityType.Installed, s_Loaded.Value.Availability);
            var access = Connect(m_Device.Port);

            // C:2 was never set, so it reads 0; the six results line up with the six addresses.
            Assert.Equal(new[] { "1234", "65538", "4321", "1", "0", "1" },
                Values(Read(access, "H:10:INT", "H:12:DINT", "I:20:INT", "C:3:BOOL", "C:2:BOOL", "D:4:BOOL")));
            access.Disconnect();
        }

        [Fact]
        public void WritesRegisterAndCoilAndReadsThemBack()
        {
            var access = Connect(m_Device.Port);
            var result = access.WriteValues(new EndPointWriteValuesRequest
            {
                DataPointValues = new[]
                {
                    new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = "H:30:INT" }, Value = "-5" },
                    new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = "C:7:BOOL" }, Value = "1" }
                }
            });

            Assert.True(result.IsSucceeded, result.ErrorMessage);
            // −5 as a 16-bit two's complement is 0xFFFB, which the device stores and which INT
            // reads back as "-5".
            Assert.Equal(0xFFFB, m_Device.HoldingRegisters[30]);
            Assert.True(m_Device.Coils[7]);
            Assert.Equal(new[] { "-5", "1" }, Values(Read(access, "H:30:INT", "C:7:BOOL")));
        }

        [Fact]
        public void WritesAndReadsStringWithoutLength()
        {
            var access = Connect(m_Device.Port);
            // STRING with no bracketed length, so the write and the read-back run with no length
            // given.
            var point = new EndPointDataPoint { DataPointAddress = "H:50:STRING" };

            var result = access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = point, Value = "Pump" } } });

            Assert.True(result.IsSucceeded, result.ErrorMessage);
            Assert.Equal(new[] { "Pump" }, Values(Read(access, "H:50:STRING")));
        }

        [Fact]
        public void TooLongStringGivesErrorResultAndKeepsConnection()
        {
            m_Device.HoldingRegisters[10] = 7;
            var access = Connect(m_Device.Port);
            // The bracket sets a length of 3, less than the four letters of "Pump", so the write
            // is refused.
            var point = new EndPointDataPoint { DataPointAddress = "H:50:STRING[3]" };

            var result = access.WriteValues(new EndPointWriteValuesRequest { DataPointValues = new[] { new NamedDataPointValue { DataPoint = point, Value = "Pump" } } });

            Assert.False(result.IsSucceeded);
            Assert.True(access.IsConnected);
            // The connection is still usable afterwards: an ordinary read of the preset register
            // works.
            Assert.Equal(new[] { "7" }, Values(Read(access, "H:10:INT")));
        }

        [Fact]
        public void ReadsRegisterAsDataTableOfSetBits()
        {
            // 10 is binary 1010, with bits 1 and 3 set. The table gets one row per set bit holding
            // its index, "1" and "3".
            m_Device.HoldingRegisters[40] = 10;
            var access = Connect(m_Device.Port);
            // Data table reads are reached through IServiceProvider on the access adapter, not
            // through IEndPointAccessAdapter itself.
            var tables = (IDataTableEndPointAccess)((IServiceProvider)access).GetService(typeof(IDataTableEndPointAccess));

            var result = tables.ReadDataTables(new EndPointReadDataTablesRequest
            {
                DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = "H:40:WORD" } }
            });

            Assert.True(result.Result.IsSucceeded);
            Assert.Equal(new[] { "1", "3" }, result.Values.Single().DataTable.Rows.Select(a => a.Items.Single()));
        }

        [Fact]
        public void AddressOutOfRangeGivesErrorValueAndKeepsConnection()
        {
            m_Device.HoldingRegisters[10] = 7;
            var access = Connect(m_Device.Port);

            // Register 5000 gives an "error" value for that point while the request as a whole
            // succeeds, since Values asserts overall success.
            Assert.Equal(new[] { "error" }, Values(Read(access, "H:5000:INT")));
            Assert.True(access.IsConnected);
            Assert.Equal(new[] { "7" }, Values(Read(access, "H:10:INT")));
        }

        [Fact]
        public void DeviceThatDoesNotAnswerGivesErrorResult()
        {
            // Accepts connections (backlog) but never reads or answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            silent.Start();
            try
            {
                // The TCP connect succeeds through the listener's backlog; the 300 ms timeout
                // keeps the unanswered read short.
                var access = Connect(((IPEndPoint)silent.LocalEndpoint).Port, 300);
                var result = Read(access, "H:10:INT");
                Assert.False(result.Result.IsSucceeded);
                // A timed-out read drops the connection, unlike the out-of-range and too-long
                // cases.
                Assert.False(access.IsConnected);
            }
            finally
            {
                silent.Stop();
            }

            // Port 1 on loopback is taken to have no listener, so Connect itself fails; no timeout
            // parameter is given here.
            var closed = s_Loaded.Value.CreateEndPointAccessAdapter();
            closed.Initialize("127.0.0.1", new[] { new OnlineNamedParameter("CommunicationType", "Tcp"), new OnlineNamedParameter("TcpPort", "1") });
            Assert.False(closed.Connect().IsSucceeded);
        }

        [Fact]
        public void AddressCheckExplainsRejectedAddresses()
        {
            var support = s_Loaded.Value.DataPointSupport;
            var feedback = new EnglishFeedback();

            // DefaultAddress passes; the two rejected addresses each add one message, in call
            // order.
            Assert.True(support.IsAddressOkay(feedback, support.DefaultAddress));
            Assert.False(support.IsAddressOkay(feedback, "C:1.2:BOOL"));
            Assert.False(support.IsAddressOkay(feedback, "X:1:INT"));
            // The bit form on a coil gets the bit message. The unknown area X gets the general
            // form message.
            Assert.Equal(new[] { "Coils and discrete inputs cannot be addressed by bit.", "The address must have the form <area>:<register>[.<bit>]:<data type>, e.g. H:100:INT." }, feedback.Messages);
        }

        [Fact]
        public void ParametersDialogShowsTheSettingsOfTheCommunicationType()
        {
            // Visibility is decided from the CommunicationType in the passed list: TCP settings
            // show for Tcp, BaudRate and SlaveId for Serial.
            var ui = s_Loaded.Value.EndPointAccessParametersUiSupport;
            var tcp = new[] { new OnlineNamedParameter("CommunicationType", "Tcp") };
            var serial = new[] { new OnlineNamedParameter("CommunicationType", "Serial") };

            Assert.True(ui.GetParameterState("TcpPort", tcp).IsVisible);
            Assert.False(ui.GetParameterState("BaudRate", tcp).IsVisible);
            Assert.True(ui.GetParameterState("BaudRate", serial).IsVisible);
            Assert.False(ui.GetParameterState("TcpPort", serial).IsVisible);
            Assert.True(ui.GetParameterState("SlaveId", serial).IsVisible);
        }
    }
}
