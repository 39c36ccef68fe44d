// Stand-in for Opc.UaFx.Client.OpcClient (Traeger OPC UA SDK, not served). It reaches an in-memory
// OpcNodeSpace by the server address instead of speaking opc.tcp.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.UaFx.Client
{
    public enum OpcClientState { Disconnected, Connecting, Connected }

    public sealed class OpcClient : IDisposable
    {
        private OpcNodeSpace m_Space;

        public OpcClient(string serverAddress)
        {
            ServerAddress = serverAddress ?? throw new ArgumentNullException(nameof(serverAddress));
        }

        public string ServerAddress { get; }
        public OpcClientState State { get; private set; }
        public int OperationTimeout { get; set; } = 10000;

        public void Connect()
        {
            if (!Uri.TryCreate(ServerAddress, UriKind.Absolute, out var uri) || uri.Scheme != "opc.tcp")
                throw new OpcException("BadTcpEndpointUrlInvalid: " + ServerAddress);
            m_Space = OpcNodeSpace.Find(ServerAddress) ?? throw new OpcException("BadNotConnected: no server at " + ServerAddress);
            State = OpcClientState.Connected;
        }

        public void Disconnect()
        {
            m_Space = null;
            State = OpcClientState.Disconnected;
        }

        public void Dispose() => Disconnect();

        public OpcNodeInfo BrowseNode(OpcNodeId nodeId)
        {
            var node = GetSpace().GetNode(nodeId);
            return node == null ? null : OpcNodeInfo.Create(node);
        }

        public OpcValue ReadNode(OpcNodeId nodeId)
        {
            var space = GetSpace();
            lock (space)
            {
                var node = space.GetNode(nodeId);
                if (node == null || !node.IsVariable)
                    return new OpcValue(null, new OpcStatus(false, "BadNodeIdUnknown"));
                // The source time stamp is the time of this read, not of the last write as an OPC
                // UA server reports it.
                return new OpcValue(node.Value is Array array ? array.Clone() : node.Value, OpcStatus.Good, DateTime.UtcNow);
            }
        }

        public OpcStatus WriteNode(OpcNodeId nodeId, object value) => GetSpace().Write(nodeId, value);

        /// <summary>History values with a source time stamp in [startTime, endTime].</summary>
        public IEnumerable<OpcHistoryValue> ReadNodeHistory(DateTime? startTime, DateTime? endTime, OpcNodeId nodeId)
        {
            var space = GetSpace();
            lock (space)
            {
                var node = space.GetNode(nodeId);
                if (node?.History == null)
                    throw new OpcException("BadHistoryOperationUnsupported: " + nodeId);
                return node.History.Where(a => (startTime == null || a.SourceTimestamp >= startTime) && (endTime == null || a.SourceTimestamp <= endTime)).ToArray();
            }
        }

        private OpcNodeSpace GetSpace()
        {
            if (State != OpcClientState.Connected || m_Space == null)
                throw new OpcException("BadNotConnected");
            return m_Space;
        }
    }

    public sealed class OpcException : Exception
    {
        public OpcException(string message) : base(message) { }
    }
}
