// Stand-in for an OPC UA server: an in-memory node space that OpcClient (stub of Opc.UaFx.Client)
// reaches by its server address. Variables sit in folders below the Objects folder; their node id
// is "ns=2;s=<path>". A variable may keep a history (time stamp, value), as a historizing server does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.UaFx
{
    public sealed class OpcNodeSpace
    {
        private static readonly Dictionary<string, OpcNodeSpace> s_Servers = new Dictionary<string, OpcNodeSpace>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<OpcNodeId, Node> m_Nodes = new Dictionary<OpcNodeId, Node>();

        private OpcNodeSpace(string serverAddress)
        {
            ServerAddress = serverAddress;
            Root = new Node(this, Opc.Ua.ObjectIds.ObjectsFolder, "Objects", false);
            m_Nodes.Add(Root.NodeId, Root);
        }

        public string ServerAddress { get; }
        internal Node Root { get; }

        /// <summary>Starts serving a node space at the address (e.g. "opc.tcp://127.0.0.1:4840").</summary>
        public static OpcNodeSpace Start(string serverAddress)
        {
            lock (s_Servers)
            {
                var space = new OpcNodeSpace(serverAddress.TrimEnd('/'));
                // Starting a second space at the same address replaces the first for later Connect
                // calls, while a real server could not bind an address already in use.
                s_Servers[space.ServerAddress] = space;
                return space;
            }
        }

        public void Stop()
        {
            lock (s_Servers) s_Servers.Remove(ServerAddress);
        }

        internal static OpcNodeSpace Find(string serverAddress)
        {
            lock (s_Servers)
            {
                s_Servers.TryGetValue(serverAddress.TrimEnd('/'), out var space);
                return space;
            }
        }

        /// <summary>Adds a variable at a '/' separated path, creating its folders.</summary>
        public OpcNodeId AddVariable(string path, OpcDataType dataType, object value, bool withHistory = false)
        {
            lock (this)
            {
                var parent = Root;
                var parts = path.Split('/');
                for (int i = 0; i < parts.Length; i++)
                {
                    var node = parent.Children.FirstOrDefault(a => a.Name == parts[i]);
                    if (node == null)
                    {
                        bool isVariable = i == parts.Length - 1;
                        node = new Node(this, new OpcNodeId(string.Join("/", parts.Take(i + 1)), 2), parts[i], isVariable);
                        parent.Children.Add(node);
                        m_Nodes.Add(node.NodeId, node);
                    }
                    parent = node;
                }
                parent.DataType = dataType;
                parent.History = withHistory ? new List<OpcHistoryValue>() : null;
                SetValue(parent, value, DateTime.UtcNow);
                return parent.NodeId;
            }
        }

        public object GetValue(string path)
        {
            lock (this) return GetNode(new OpcNodeId(path, 2))?.Value;
        }

        /// <summary>Sets a variable as the process does; historized values are recorded with the time stamp.</summary>
        public void SetValue(string path, object value, DateTime timeStamp)
        {
            lock (this) SetValue(GetNode(new OpcNodeId(path, 2)) ?? throw new KeyNotFoundException(path), value, timeStamp);
        }

        internal Node GetNode(OpcNodeId nodeId)
        {
            m_Nodes.TryGetValue(nodeId, out var node);
            return node;
        }

        private static void SetValue(Node node, object value, DateTime timeStamp)
        {
            node.Value = value;
            node.History?.Add(new OpcHistoryValue(value, timeStamp));
        }

        internal OpcStatus Write(OpcNodeId nodeId, object value)
        {
            lock (this)
            {
                var node = GetNode(nodeId);
                if (node == null || !node.IsVariable)
                    return new OpcStatus(false, "BadNodeIdUnknown");
                // The check compares CLR types with the current value and never looks at DataType,
                // so a variable whose value is null takes a value of any type; an OPC UA server
                // checks a write against the variable's DataType.
                if (value == null || (value.GetType() != node.Value?.GetType() && node.Value != null))
                    return new OpcStatus(false, "BadTypeMismatch");
                SetValue(node, value, DateTime.UtcNow);
                return OpcStatus.Good;
            }
        }

        internal sealed class Node
        {
            public Node(OpcNodeSpace space, OpcNodeId nodeId, string name, bool isVariable)
            {
                Space = space;
                NodeId = nodeId;
                Name = name;
                IsVariable = isVariable;
            }

            public OpcNodeSpace Space { get; }
            public OpcNodeId NodeId { get; }
            public string Name { get; }
            public bool IsVariable { get; }
            public List<Node> Children { get; } = new List<Node>();
            public OpcDataType DataType { get; set; }
            public object Value { get; set; }
            public List<OpcHistoryValue> History { get; set; }
        }
    }
}
