/*
 * Turns a data point's value into table rows for clients. When the value carries a history list,
 * up to 5000 of its latest entries, chosen using the client's last modification id, become
 * timestamp/value rows. Any other value goes to the base table conversion. The history list's
 * modification id is passed back with the rows, and the modification type tells the client whether
 * to replace its table or extend it.
 */
using System;
using System.Globalization;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Online.OpcUa.Standard;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    public class OpcUaDataTableAccess : DataTableAccess
    {
        public OpcUaDataTableAccess(AccessAdapterBase endPointAccess)
            : base(endPointAccess)
        {
        }

        protected override EndPointDataTableValueResult GetEndPointDataTableValueResult(string dataPointAddress, OnlineValue simpleValue, string clientLastModificationId)
        {
            if (simpleValue != null && simpleValue.ExtendedValue is HistoryList aggregatedValues)
            {
                var result = aggregatedValues.TakeLatestHistoryItems(5000, clientLastModificationId);
                var rows = new System.Collections.Generic.List<EndPointDataTableRow>();
                foreach (var item in result.Items)
                {
                    // Invariant culture keeps timestamp and value text the same whatever the
                    // server's locale.
                    var timeStamp = item.TimeStamp.ToString(CultureInfo.InvariantCulture);
                    var value = Convert.ToString(item.Value, CultureInfo.InvariantCulture);
                    rows.Add(new EndPointDataTableRow()
                    {
                        Items = new string[] { timeStamp, value },
                    });
                }

                var tableResult = new EndPointDataTableValueResult();
                tableResult.DataTable = new EndPointDataTable() { Rows = rows.ToArray() };
                tableResult.AccessState = DataPointAccessState.Valid;
                tableResult.ModificationId = result.ModificationId;
                // An empty result is reported as no modifications even when the content type is
                // AllItems, so the client keeps its existing rows.
                if (rows.Count == 0)
                {
                    tableResult.ModificationType = EndPointDataTableModificationType.NoModifications;
                }
                else
                {
                    // AllItems means the rows form the complete table, so the client resets. Any
                    // other content type means the rows are appended to what the client already
                    // holds.
                    if (result.ContentType == HistoryListContentType.AllItems)
                    {
                        tableResult.ModificationType = EndPointDataTableModificationType.Reset;
                    }
                    else
                    {
                        tableResult.ModificationType = EndPointDataTableModificationType.NewRowsAppended;
                    }
                }

                return tableResult;
            }
            else
            {
                return base.GetEndPointDataTableValueResult(dataPointAddress, simpleValue, clientLastModificationId);
            }
        }

        /// <summary>
        /// Array elements are formatted by the same helper that OpcUaOnlineAccess uses.
        /// </summary>
        protected override string GetArrayElementAsInvariantString(object value)
        {
            return OpcUaOnlineAccess.GetArrayElementAsInvariantString(value);
        }
    }
}
