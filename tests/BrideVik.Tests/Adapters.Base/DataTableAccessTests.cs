/*
 * Checks DataTableAccess, which reads data points through an AccessAdapterBase and turns each
 * value into a data table. An integer gives one row per set bit, an array gives one row per
 * element, and text gives an error. A dictionary-backed driver supplies the values, and
 * modification ids let an unchanged value be answered without resending the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using TalbeTor.HmiScreen.Online.Communication;
using Xunit;

namespace BrideVik.Tests.Adapters.Base
{
    public class DataTableAccessTests
    {
        // Driver that answers each value from a map keyed by the data point address.
        private sealed class MapDriver : IOnlineAccessDriver
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public bool IsConnected => true;
            public OnlineOperationResult Connect() => OnlineOperationResult.Succeeded;
            public OnlineOperationResult Disconnect() => OnlineOperationResult.Succeeded;
            public event EventHandler IsConnectedChanged { add { } remove { } }
            /// <summary>
            /// Fills every requested value from Values by its description name and marks it good. A
            /// name missing from Values throws KeyNotFoundException from the dictionary indexer.
            /// </summary>
            public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
            {
                foreach (var v in values)
                {
                    v.ExtendedValue = Values[v.Description.Name];
                    ((OnlineValue)v).Quality = new OnlineValueQuality(true);
                }
                return OnlineOperationResult.Succeeded;
            }
            public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values) => OnlineOperationResult.Succeeded;
        }

        private sealed class MapAdapter : AccessAdapterBase
        {
            public readonly MapDriver Driver = new MapDriver();
            protected override IOnlineAccessDriver CreateOnlineAccess() => Driver;
            protected override List<OnlineValue> CreateOnlineValues(IEnumerable<NamedDataPointValue> dataPoints) => null;
            /// <summary>
            /// The description is built from the data point address, so the address given in a
            /// request is the key MapDriver looks up.
            /// </summary>
            protected override OnlineValue CreateOnlineValue(EndPointDataPoint dataPoint) =>
                new OnlineValue(new OnlineValueDescription(new AddressId(dataPoint.DataPointAddress), null));
        }

        /// <summary>
        /// Initializes with an empty parameter list and connects, because a read on an unconnected
        /// adapter fails.
        /// </summary>
        private static MapAdapter Connected()
        {
            var adapter = new MapAdapter();
            adapter.Initialize("local", new OnlineNamedParameter[0]);
            Assert.True(adapter.Connect().IsSucceeded);
            return adapter;
        }

        /// <summary>
        /// With no LastModificationId the caller holds no earlier table, so the first answer is a
        /// full table.
        /// </summary>
        private static EndPointReadDataTablesRequest Request(string address, string lastId = null) => new EndPointReadDataTablesRequest
        {
            DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = address, LastModificationId = lastId } }
        };

        private static string[] Rows(EndPointDataTableValueResult r) => r.DataTable.Rows.Select(a => a.Items.Single()).ToArray();

        [Fact]
        public void IntegerBecomesListOfSetBits_AndUnchangedValueSendsNoTable()
        {
            var adapter = Connected();
            adapter.Driver.Values["bits"] = 10;
            var access = new DataTableAccess(adapter);

            var first = access.ReadDataTables(Request("bits")).Values.Single();
            Assert.Equal(DataPointAccessState.Valid, first.AccessState);
            Assert.Equal(EndPointDataTableModificationType.Reset, first.ModificationType);
            // 10 is binary 1010, so bits 1 and 3 are set and the table holds the rows "1" and "3",
            // lowest bit first.
            Assert.Equal(new[] { "1", "3" }, Rows(first));

            // Passing back the id from the first read while the value is still 10 yields the same
            // id, NoModifications and no table.
            var second = access.ReadDataTables(Request("bits", first.ModificationId)).Values.Single();
            Assert.Equal(first.ModificationId, second.ModificationId);
            Assert.Equal(EndPointDataTableModificationType.NoModifications, second.ModificationType);
            Assert.Null(second.DataTable);
        }

        [Fact]
        public void ArrayBecomesOneRowPerElement_TextIsRejected()
        {
            var adapter = Connected();
            adapter.Driver.Values["arr"] = new[] { 1.5, 2.0, -3.0 };
            adapter.Driver.Values["text"] = "abc";
            var access = new DataTableAccess(adapter);

            // Each element becomes a row in array order, and whole doubles lose their fraction
            // digits: 2.0 reads "2" and -3.0 reads "-3".
            Assert.Equal(new[] { "1.5", "2", "-3" }, Rows(access.ReadDataTables(Request("arr")).Values.Single()));
            var text = access.ReadDataTables(Request("text")).Values.Single();
            Assert.Equal(DataPointAccessState.Error, text.AccessState);
            Assert.Null(text.DataTable);
        }

        [Fact]
        public void ReadWithoutConnectGivesError()
        {
            var adapter = new MapAdapter();
            // Without Connect the read fails as a whole and returns no value list.
            var result = adapter.ReadValues(new EndPointReadValuesRequest { DataPoints = new[] { new EndPointDataPoint { DataPointAddress = "x" } } });
            Assert.False(result.Result.IsSucceeded);
            Assert.Null(result.Values);
        }
    }
}
