/*
 * Resolves data point addresses to NodeInfo objects and caches them by address; what an address
 * means depends on the addressing mode fixed at construction. In NodeId mode, each uncached
 * address is turned into an OpcNodeId and wrapped in a NodeInfo that browses later on demand. In
 * the name modes, uncached paths are resolved together through VariableProvider and wrapped with
 * their browsed info. Results keep the order of the requested addresses, and Clear empties both
 * caches under the same lock as the lookups.
 */
using Opc.UaFx;
using Opc.UaFx.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrideVik.Online.OpcUa.Standard
{
    public class NodeInfoProvider
    {
        #region Fields

        private readonly OpcClient m_OpcClient;
        /// <summary>
        /// Keyed by the raw address in NodeId mode and by NodePath.Id in the name modes; entries
        /// stay until Clear.
        /// </summary>
        private readonly Dictionary<string, NodeInfo> m_NodeInfos;
        private readonly NodeAddressingMode m_NodeAddressingMode;
        private readonly OpcUaDataTypeProvider m_DataTypeProvider;
        private readonly VariableProvider m_VariableProvider;

        #endregion Fields

        #region Constructors

        public NodeInfoProvider(OpcClient opcClient, NodeAddressingMode addressingMode)
        {
            if (opcClient == null)
            {
                throw new ArgumentNullException(nameof(opcClient));
            }

            m_NodeInfos = new Dictionary<string, NodeInfo>();
            m_VariableProvider = new VariableProvider(opcClient, addressingMode);
            m_NodeAddressingMode = addressingMode;
            m_OpcClient = opcClient;
            m_DataTypeProvider = new OpcUaDataTypeProvider(opcClient);
        }

        #endregion Constructors

        public void Clear()
        {
            lock (this)
            {
                m_VariableProvider.Clear();
                m_NodeInfos.Clear();
            }
        }

        public OpcNodeId GetNodeId(string address)
        {
            var nodeInfo = GetNodeInfo(address);
            if (nodeInfo == null)
            {
                return null;
            }

            return nodeInfo.NodeId;
        }

        /// <summary>
        /// Returns the single entry of a one-address batch, which is null when that address could
        /// not be resolved.
        /// </summary>
        internal NodeInfo GetNodeInfo(string address)
        {
            var nodeInfos = GetNodeInfos(new[] { address });
            if (nodeInfos == null)
            {
                return null;
            }

            return nodeInfos.FirstOrDefault();
        }

        internal IEnumerable<NodeInfo> GetNodeInfos(IEnumerable<string> addresses)
        {
            lock (this)
            {
                // Every mode other than NodeId goes through name resolution.
                if (m_NodeAddressingMode == NodeAddressingMode.NodeId)
                {
                    return GetNodeInfosByNodeIds(addresses.ToArray());
                }
                else
                {
                    return GetNodeInfosByNodeNames(addresses.ToArray());
                }
            }
        }

        public OpcDataType? GetDataType(string address)
        {
            var nodeInfo = GetNodeInfo(address);
            if (nodeInfo == null)
            {
                return null;
            }

            return nodeInfo.DataType;
        }

        /// <summary>
        /// Splits an optional numeric namespace prefix from a name. "2:Tank" gives 2 and "Tank",
        /// while "Tank", ":Tank" and "ab:Tank" stay whole with no namespace, because the prefix
        /// must be non-empty and parse as an integer. Only the first colon counts, so "2:a:b" gives
        /// "a:b".
        /// </summary>
        private static void GetRelativeName(string name, out string relativeName, out int? namespaceIndex)
        {
            // initializes output parameters.
            relativeName = name;
            namespaceIndex = null;

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // extract the urn prefix.
            int index = name.IndexOf(':');

            if (index > 0 && Int32.TryParse(name.Substring(0, index), NumberStyles.Any, CultureInfo.InvariantCulture, out int namespaceIndexValue))
            {
                namespaceIndex = namespaceIndexValue;
                relativeName = name.Substring(index + 1);
            }
        }

        /// <summary>
        /// Fills results in input order from the cache and collects the misses with their
        /// positions. It creates NodeInfos for the misses in one pass and stores them at the same
        /// positions. The counts are compared before copying, so a short result leaves every missed
        /// slot null and caches nothing. A duplicate missed address gets a NodeInfo in each slot,
        /// but only the first is cached.
        /// </summary>
        private NodeInfo[] GetNodeInfosByNodeIds(string[] nodeIds)
        {
            if (nodeIds == null || nodeIds.Length == 0)
            {
                return new NodeInfo[0];
            }

            var missingIds = new List<string>();
            var missingIdIndices = new List<int>();
            var results = new NodeInfo[nodeIds.Length];

            for (int nIndex = 0; nIndex < nodeIds.Length; nIndex++)
            {
                string nodeId = nodeIds[nIndex];

                if (!m_NodeInfos.TryGetValue(nodeId, out NodeInfo chaNodeInfo))
                {
                    missingIds.Add(nodeId);
                    missingIdIndices.Add(nIndex);
                    continue;
                }

                results[nIndex] = chaNodeInfo;
            }

            var missingNodeInfos = missingIdIndices.Count == 0
                ? new List<NodeInfo>()
                : CreateNodeInfosByNodeIds(missingIds)?.ToList();


            if (missingNodeInfos != null && missingIdIndices.Count == missingNodeInfos.Count)
            {
                for (int i = 0; i < missingIdIndices.Count; i++)
                {
                    int index = missingIdIndices[i];
                    NodeInfo nodeInfo = missingNodeInfos[i];
                    string id = missingIds[i];

                    results[index] = nodeInfo;
                    if (!m_NodeInfos.ContainsKey(id))
                    {
                        m_NodeInfos.Add(id, nodeInfo);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// ToArray runs the conversions immediately, inside the caller's lock. If parsing an id
        /// throws, the exception leaves GetNodeInfos and nothing from this batch is cached.
        /// </summary>
        private IEnumerable<NodeInfo> CreateNodeInfosByNodeIds(List<string> missingIds)
        {
            IEnumerable<OpcNodeId> convertedIds = missingIds.Select(a => GetOpcNodeId(a));
            return convertedIds.Select(opcId => new NodeInfo(opcId, m_DataTypeProvider, m_OpcClient)).ToArray();
        }

        /// <summary>
        /// Only NodeId mode is handled; any other mode throws NotSupportedException. Text starting
        /// with "ns=", in any letter case, is parsed as it stands. Anything else becomes a string
        /// id, so "2:Level" becomes "ns=2;s=Level" and "Level" becomes "ns=0;s=Level".
        /// </summary>
        private OpcNodeId GetOpcNodeId(string address)
        {
            if (m_NodeAddressingMode == NodeAddressingMode.NodeId)
            {
                string nodeIdText;
                // turn a name into a fully qualified id if needed.
                if (address.StartsWith("ns=", true, CultureInfo.InvariantCulture))
                {
                    nodeIdText = address;
                }
                else
                {
                    // split qualifier from the relative name.
                    GetRelativeName(address, out string relativeName, out int? namespaceIndex);
                    nodeIdText = "ns=" + (namespaceIndex ?? 0).ToString(CultureInfo.InvariantCulture) + ";s=" + relativeName;
                }

                return OpcNodeId.Parse(nodeIdText);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Follows the same cache-then-fill pattern as the NodeId path, keyed by NodePath.Id, but
        /// misses are resolved in one VariableProvider call and wrapped around their browsed info.
        /// A null child still yields a NodeInfo with null info and node id, stored like any other.
        /// If VariableProvider returns null or a different count, the missed slots stay null and
        /// nothing is cached.
        /// </summary>
        private NodeInfo[] GetNodeInfosByNodeNames(string[] names)
        {
            lock (this)
            {
                if (names == null || names.Length == 0)
                {
                    return new NodeInfo[0];
                }

                VariableProvider.NodePath[] pathse = names.Select(a => new VariableProvider.NodePath(a)).ToArray();

                var namesToReadMetaData = new List<VariableProvider.NodePath>();
                var missingIdIndices = new List<int>();
                var results = new NodeInfo[pathse.Length];

                for (int nIndex = 0; nIndex < pathse.Length; nIndex++)
                {
                    var path = pathse[nIndex];
                    string id = path.Id;
                    if (!m_NodeInfos.TryGetValue(id, out NodeInfo chaNodeInfo))
                    {
                        namesToReadMetaData.Add(path);
                        missingIdIndices.Add(nIndex);
                        continue;
                    }

                    results[nIndex] = chaNodeInfo;
                }

                var missingNodeInfos = new List<NodeInfo>();
                if (missingIdIndices.Count > 0)
                {
                    IEnumerable<ChildOpcNodeInfo> childNodes = m_VariableProvider.GetVariableInfos(namesToReadMetaData.ToArray());

                    if (childNodes != null)
                    {
                        missingNodeInfos = childNodes.Select(a => new NodeInfo(a?.OpcNodeInfo, m_DataTypeProvider)).ToList();
                    }
                }

                if (missingIdIndices.Count == missingNodeInfos.Count)
                {
                    for (int i = 0; i < missingIdIndices.Count; i++)
                    {
                        int index = missingIdIndices[i];
                        NodeInfo nodeInfo = missingNodeInfos[i];

                        VariableProvider.NodePath path = namesToReadMetaData[i];

                        results[index] = nodeInfo;
                        if (!m_NodeInfos.ContainsKey(path.Id))
                        {
                            m_NodeInfos.Add(path.Id, nodeInfo);
                        }
                    }
                }

                return results;
            }
        }
    }
}
