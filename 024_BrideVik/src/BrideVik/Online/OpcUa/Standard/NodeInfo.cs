/*
 * Wraps an OPC UA node and lazily reads what is needed to handle it as a data point: the browsed
 * node info, its data type, its array shape and whether the user may read its history. A NodeInfo
 * built from already browsed info does not browse. One built from a node id and client browses on
 * the first access to Info and caches the result. ChildOpcNodeInfo pairs browsed info with the
 * name chosen by the addressing mode.
 */
using Opc.UaFx;
using Opc.UaFx.Client;
using System;

namespace BrideVik.Online.OpcUa.Standard
{
    internal sealed class ChildOpcNodeInfo
    {
        public OpcNodeInfo OpcNodeInfo { get; }

        public string Name { get; }

        public int? NamespaceIndex { get; }

        #region Constructors

        public ChildOpcNodeInfo(OpcNodeInfo opcNodeInfo, NodeAddressingMode addressingMode)
        {
            OpcNodeInfo = opcNodeInfo ?? throw new ArgumentNullException(nameof(opcNodeInfo));
            // DisplayName mode names the child by display name; every other mode, NodeId included,
            // uses the browse name.
            Name = NodeInfoUtilities.GetNodeName(opcNodeInfo, nodeNametype: addressingMode == NodeAddressingMode.DisplayName ? NodeInfoUtilities.OpcUaNodeNameType.DisplayName : NodeInfoUtilities.OpcUaNodeNameType.BrowseName);
            NamespaceIndex = opcNodeInfo.NodeId.NamespaceIndex;
        }
        #endregion Constructors
    }

    internal sealed class NodeInfo
    {
        #region Properties

        OpcNodeInfo m_NodeInfo;
        private readonly OpcClient m_Client;
        private bool m_IsNodeInfoInitialized;
        bool? m_IsArray;
        int? m_ArrayDimensions;
        OpcDataType? m_DataType;
        bool? m_WithHistory;
        private readonly OpcUaDataTypeProvider m_DataTypeProvider;

        public OpcDataType DataType
        {
            get
            {
                // Goes through Info, so it may trigger the browse. Only variable nodes have a data
                // type; other nodes, or an unavailable node, give default(OpcDataType) without
                // caching it.
                var variableInfo = this.Info as OpcVariableNodeInfo;
                if (variableInfo != null)
                {
                    if (m_DataType == null)
                    {
                        m_DataType = m_DataTypeProvider.GetDataType(variableInfo);
                    }
                }
                else
                {
                    return default(OpcDataType);
                }

                return m_DataType.Value;
            }
        }

        public int ArrayDimensions
        {
            get
            {
                EnsureArrayDimensionsSet();
                return m_ArrayDimensions ?? default;
            }
        }

        public bool IsArray
        {
            get
            {
                EnsureArrayDimensionsSet();
                return m_IsArray ?? default;
            }
        }

        public OpcNodeInfo Info
        {
            get
            {
                lock (this)
                {
                    // Browses until one attempt succeeds. A thrown exception leaves the flag
                    // unset, so the next access retries, while a null result is kept as
                    // initialized. The browsed-info constructor sets the flag, so that path never
                    // uses m_Client, which it leaves null.
                    if (m_NodeInfo == null && !m_IsNodeInfoInitialized)
                    {
                        try
                        {
                            m_NodeInfo = m_Client.BrowseNode(NodeId);
                            m_IsNodeInfoInitialized = true;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return m_NodeInfo;
                }
            }
        }

        public OpcNodeId NodeId { get; }


        public bool WithHistory
        {
            get
            {
                // Caches false at first, so a read or conversion failure counts as no history; a
                // failed browse is not cached, so a later successful one is still queried.
                if (!m_WithHistory.HasValue && Info != null)
                {
                    m_WithHistory = false;

                    try
                    {
                        var av = Info?.Attribute(OpcAttribute.UserAccessLevel);
                        if (av != null && av.Value != (OpcValue)null)
                        {
                            // UserAccessLevel is a bit mask; the value is converted to int and
                            // tested for the HistoryRead bit. A non-numeric value throws and
                            // leaves the cached false.
                            AccessLevelType v = (AccessLevelType)Convert.ToInt32(av.Value.Value);

                            m_WithHistory = v.HasFlag(AccessLevelType.HistoryRead);
                        }
                    }
                    catch (Exception)
                    {
                        // continue
                    }
                }

                return m_WithHistory ?? false;
            }
        }

        #endregion Properties

        #region Constructors

        public NodeInfo(OpcNodeInfo nodeInfo, OpcUaDataTypeProvider dataTypeProvider)
        {
            m_NodeInfo = nodeInfo;

            NodeId = m_NodeInfo?.NodeId;

            m_DataTypeProvider = dataTypeProvider;

            m_IsNodeInfoInitialized = true;
        }

        public NodeInfo(OpcNodeId nodeId, OpcUaDataTypeProvider dataTypeProvider, OpcClient client)
        {
            NodeId = nodeId ?? throw new ArgumentNullException(nameof(nodeId));
            m_DataTypeProvider = dataTypeProvider ?? throw new ArgumentNullException(nameof(dataTypeProvider));
            m_Client = client ?? throw new ArgumentNullException(nameof(client));
        }
        #endregion Constructors

        /// <summary>
        /// Reads m_NodeInfo directly rather than through Info, so it never starts a browse, and
        /// while that field is null it reports no array. Otherwise the ArrayDimensions attribute is
        /// read once: a non-null value means an array, and when the value is an Array its length is
        /// stored, so a two-dimensional node gives 2. Any exception records a scalar with zero
        /// dimensions.
        /// </summary>
        private void EnsureArrayDimensionsSet()
        {
            try
            {
                if (m_NodeInfo == null)
                {
                    m_ArrayDimensions = 0;
                    m_IsArray = false;
                    return;
                }

                if (!m_IsArray.HasValue)
                {
                    var av = m_NodeInfo.Attribute(OpcAttribute.ArrayDimensions);
                    if (av == null)
                    {
                        m_IsArray = false;
                        m_ArrayDimensions = 0;
                        return;
                    }

                    m_IsArray = av.Value.Value != null;

                    if (av.Value.Value is Array arr)
                    {
                        m_ArrayDimensions = arr.Length;
                    }
                    else
                    {
                        m_ArrayDimensions = 0;
                    }
                }
            }
            catch (Exception)
            {
                m_ArrayDimensions = 0;
                m_IsArray = false;
            }
        }

    }
}
