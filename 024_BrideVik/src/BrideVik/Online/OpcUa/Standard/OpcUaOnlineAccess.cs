/*
 * Connects to an OPC UA server through OpcClient and moves values between the host's IOnlineValue
 * objects and server nodes. Connect and Disconnect replace or drop the client together with its
 * NodeInfoProvider, which resolves value names to node ids, data types and history support.
 * GetValues and SetValues resolve all names in one batch, then walk the values in step with the
 * results. Connect, Disconnect, Dispose, GetValues and SetValues lock on the instance, so they run
 * one at a time. History read for table values accumulates per node in a cache kept for the
 * driver's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Opc.UaFx;
using Opc.UaFx.Client;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.OpcUa.Standard
{
    /// <summary>
    /// Driver for an OPC UA server. Values are addressed symbolically (AddressId.Name) in the
    /// configured addressing mode. A value whose custom parameters ask for a table
    /// ("TablePreferred") and whose node keeps a history is read as a HistoryList.
    /// </summary>
    public sealed class OpcUaOnlineAccess : IOnlineAccessDriver, IOnlineAccessTimeoutSupport, IDisposable
    {
        /// <summary>
        /// Only the text "true", in any letter case, under this key turns table reading on; "yes"
        /// or "1" do not.
        /// </summary>
        public const string TablePreferredParameterName = "TablePreferred";

        private readonly OpcUaCommunicationConfig m_Config;
        /// <summary>
        /// Created once and not cleared by CloseClient, so cached history is kept across
        /// reconnects.
        /// </summary>
        private readonly HistoryListCache m_HistoryListCache;
        /// <summary>
        /// Null while disconnected; it is set in Connect and cleared together with
        /// m_NodeInfoProvider in CloseClient.
        /// </summary>
        private OpcClient m_Client;
        private NodeInfoProvider m_NodeInfoProvider;

        public OpcUaOnlineAccess(OpcUaCommunicationConfig config)
        {
            m_Config = config ?? throw new ArgumentNullException(nameof(config));
            m_HistoryListCache = new HistoryListCache();
        }

        public event EventHandler IsConnectedChanged;

        /// <summary>
        /// Read without the lock; it follows the client's own state, not only calls to Connect and
        /// Disconnect.
        /// </summary>
        public bool IsConnected => m_Client != null && m_Client.State == OpcClientState.Connected;

        public int TimeoutInMilliseconds => m_Config.TimeoutInMilliseconds;

        public OnlineOperationResult Connect()
        {
            lock (this)
            {
                // Any earlier client is closed first, so calling Connect again replaces the
                // session.
                CloseClient();
                try
                {
                    var client = new OpcClient(m_Config.Uri);
                    client.OperationTimeout = m_Config.TimeoutInMilliseconds;
                    client.Connect();
                    m_Client = client;
                    m_NodeInfoProvider = new NodeInfoProvider(client, m_Config.NodeAddressingMode);
                }
                catch (Exception ex)
                {
                    // Also undoes a failure in the NodeInfoProvider constructor after m_Client was
                    // set, so the driver is not left half connected; IsConnectedChanged is not
                    // raised on failure.
                    CloseClient();
                    return new OnlineOperationResult(ex.Message);
                }
            }
            // Raised only on success, after the lock is released.
            IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            return OnlineOperationResult.Succeeded;
        }

        public OnlineOperationResult Disconnect()
        {
            lock (this)
            {
                CloseClient();
            }
            // Raised even when there was no client to close.
            IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            return OnlineOperationResult.Succeeded;
        }

        public void Dispose()
        {
            lock (this)
            {
                CloseClient();
            }
        }

        /// <summary>
        /// Every value gets its own quality; the call itself fails only without a connection.
        /// </summary>
        public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                // Without a connection the whole call fails and no Quality is touched.
                if (!IsConnected)
                {
                    return new OnlineOperationResult("Not connected");
                }

                var valueList = values.ToList();
                // The result is read by index in step with valueList, so it must keep input order
                // and count; a null entry or a null Info means the name was not found.
                var nodeInfos = m_NodeInfoProvider.GetNodeInfos(valueList.Select(a => a.Description.Name)).ToArray();
                for (int i = 0; i < valueList.Count; i++)
                {
                    var value = valueList[i];
                    var nodeInfo = nodeInfos[i];
                    // Errors are caught per value, so one failing node does not stop the rest.
                    try
                    {
                        if (nodeInfo?.Info == null)
                        {
                            value.Quality = new OnlineValueQuality(false, "Node not found: " + value.Description.Name);
                            continue;
                        }

                        // Both the flag and a node with history are needed; a flagged node without
                        // history is read as a single value.
                        if (IsTablePreferred(value) && nodeInfo.WithHistory)
                        {
                            // The value receives the node's cached HistoryList, extended by this
                            // read.
                            value.ExtendedValue = ReadHistory(nodeInfo.NodeId);
                            value.Quality = new OnlineValueQuality();
                            continue;
                        }

                        var opcValue = m_Client.ReadNode(nodeInfo.NodeId);
                        if (opcValue.Status.IsBad)
                        {
                            // A bad read leaves ExtendedValue as it was and gives the status
                            // description, or "Bad" when there is none.
                            value.Quality = new OnlineValueQuality(false, opcValue.Status.Description ?? "Bad");
                            continue;
                        }

                        value.ExtendedValue = opcValue.Value;
                        value.Quality = new OnlineValueQuality();
                    }
                    catch (Exception ex)
                    {
                        value.Quality = new OnlineValueQuality(false, ex.Message);
                    }
                }

                // Succeeds even when every value is bad, so callers must check each Quality.
                return OnlineOperationResult.Succeeded;
            }
        }

        /// <summary>
        /// The extended value (text or value) is converted into the node's data type first. The
        /// first failure stops the writing.
        /// </summary>
        public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values)
        {
            lock (this)
            {
                if (!IsConnected)
                {
                    return new OnlineOperationResult("Not connected");
                }

                var valueList = values.ToList();
                var nodeInfos = m_NodeInfoProvider.GetNodeInfos(valueList.Select(a => a.Description.Name)).ToArray();
                for (int i = 0; i < valueList.Count; i++)
                {
                    var nodeInfo = nodeInfos[i];
                    // Unlike GetValues, the first unknown name ends the call; values before it are
                    // already written and are not undone.
                    if (nodeInfo?.Info == null)
                    {
                        return new OnlineOperationResult("Node not found: " + valueList[i].Description.Name);
                    }

                    object newValue;
                    try
                    {
                        newValue = ConvertValue(valueList[i].ExtendedValue, nodeInfo.DataType);
                    }
                    catch (Exception ex)
                    {
                        return new OnlineOperationResult("Can't convert value for " + valueList[i].Description.Name + ": " + ex.Message);
                    }

                    // Nodes are written one by one; a bad status stops the loop and reports the
                    // value's name and the status description.
                    var status = m_Client.WriteNode(nodeInfo.NodeId, newValue);
                    if (status.IsBad)
                    {
                        return new OnlineOperationResult(valueList[i].Description.Name + ": " + status.Description);
                    }
                }

                return OnlineOperationResult.Succeeded;
            }
        }

        /// <summary>
        /// Array elements as invariant text; booleans give "1" or "0", as single values do.
        /// </summary>
        public static string GetArrayElementAsInvariantString(object value)
        {
            // true gives "1", a DateTime gives round-trip "o" text, and null gives an empty
            // string.
            if (value is bool b)
            {
                return b ? "1" : "0";
            }

            if (value is DateTime dateTime)
            {
                return dateTime.ToString("o", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the history items newer than the ones already cached for the node.
        /// </summary>
        private HistoryList ReadHistory(OpcNodeId nodeId)
        {
            var historyList = m_HistoryListCache.GetList(nodeId);
            // the start is exclusive, so the newest cached item is not read twice
            var historyValues = m_Client.ReadNodeHistory(historyList.GetLatestTimeStamp()?.AddTicks(1), DateTime.UtcNow, nodeId);
            // Only items with good status and a source timestamp are kept, each paired as
            // timestamp and value.
            historyList.AddNewItems(historyValues
                .Where(a => a.Status.IsGood && a.SourceTimestamp.HasValue)
                .Select(a => new HistoryItem(a.SourceTimestamp.Value, a.Value))
                .ToList());
            return historyList;
        }

        private static bool IsTablePreferred(IOnlineValue value)
        {
            var parameters = value.Description.CustomParameters;
            return parameters != null && parameters.TryGetValue(TablePreferredParameterName, out var text) &&
                   string.Compare(text, "true", StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static object ConvertValue(object value, OpcDataType dataType)
        {
            if (value is string text)
            {
                text = text.Trim();
                // Text is trimmed first. For Boolean nodes "1" and "0" are accepted, matching
                // GetArrayElementAsInvariantString, and anything else goes to bool.Parse, so "yes"
                // throws and SetValues reports it as a conversion error.
                if (dataType == OpcDataType.Boolean)
                {
                    if (text == "1") return true;
                    if (text == "0") return false;
                    return bool.Parse(text);
                }
                value = text;
            }

            // Other values go through Convert with invariant culture: text needs '.' as decimal
            // point, a double 3.7 written to Int32 becomes 4, and 300 to Byte throws
            // OverflowException.
            switch (dataType)
            {
                case OpcDataType.Boolean: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case OpcDataType.SByte: return Convert.ToSByte(value, CultureInfo.InvariantCulture);
                case OpcDataType.Byte: return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case OpcDataType.Int16: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case OpcDataType.UInt16: return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                case OpcDataType.Int32: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case OpcDataType.UInt32: return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                case OpcDataType.Int64: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case OpcDataType.UInt64: return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                case OpcDataType.Float: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case OpcDataType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case OpcDataType.DateTime: return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                // Any other data type is written as invariant text; null becomes an empty string.
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private void CloseClient()
        {
            if (m_Client != null)
            {
                // Disconnect errors are swallowed so the fields are reset even for a dropped
                // connection.
                try
                {
                    m_Client.Disconnect();
                }
                catch (Exception)
                {
                }
            }

            m_Client = null;
            m_NodeInfoProvider = null;
        }
    }
}
