// Stand-in for Opc.UaFx's browse results (OpcNodeInfo, OpcVariableNodeInfo): views of a node of the
// in-memory node space (OpcNodeSpace).
using System.Collections.Generic;
using System.Linq;

namespace Opc.UaFx
{
    public class OpcNodeInfo
    {
        internal OpcNodeInfo(OpcNodeSpace.Node node) { Node = node; }

        internal OpcNodeSpace.Node Node { get; }
        public OpcNodeId NodeId => Node.NodeId;
        public string DisplayName => Node.Name;

        public virtual OpcAttributeInfo Attribute(OpcAttribute attribute)
        {
            switch (attribute)
            {
                case OpcAttribute.NodeId: return new OpcAttributeInfo(new OpcValue(Node.NodeId));
                case OpcAttribute.BrowseName: return new OpcAttributeInfo(new OpcValue(new OpcName(Node.Name)));
                case OpcAttribute.DisplayName: return new OpcAttributeInfo(new OpcValue(Node.Name));
                // Any attribute not listed gives null in this stub, and for a variable that
                // includes DataType, which every OPC UA variable node carries.
                default: return null;
            }
        }

        public IEnumerable<OpcNodeInfo> Children(OpcNodeCategory categories)
        {
            lock (Node.Space)
            {
                return Node.Children
                    .Where(a => (categories & (a.IsVariable ? OpcNodeCategory.Variables : OpcNodeCategory.Objects)) != 0)
                    .Select(a => Create(a)).ToArray();
            }
        }

        internal static OpcNodeInfo Create(OpcNodeSpace.Node node) => node.IsVariable ? new OpcVariableNodeInfo(node) : new OpcNodeInfo(node);
    }

    public sealed class OpcVariableNodeInfo : OpcNodeInfo
    {
        internal OpcVariableNodeInfo(OpcNodeSpace.Node node) : base(node) { }

        public OpcNodeId DataTypeId => new OpcNodeId((uint)Node.DataType + 1, 0);
        public OpcDataTypeInfo DataType => new OpcDataTypeInfo(Node.DataType);

        public override OpcAttributeInfo Attribute(OpcAttribute attribute)
        {
            lock (Node.Space)
            {
                switch (attribute)
                {
                    case OpcAttribute.Value: return new OpcAttributeInfo(new OpcValue(Node.Value));
                    case OpcAttribute.ArrayDimensions:
                        return Node.Value is System.Array array ? new OpcAttributeInfo(new OpcValue(new[] { array.Length })) : null;
                    case OpcAttribute.AccessLevel:
                    case OpcAttribute.UserAccessLevel:
                        // CurrentRead | CurrentWrite, plus HistoryRead when history is kept
                        return new OpcAttributeInfo(new OpcValue((byte)(Node.History != null ? 0x7 : 0x3)));
                    default: return base.Attribute(attribute);
                }
            }
        }
    }
}
