// Stand-in for the value types of Opc.UaFx (Traeger OPC UA SDK), which no registry serves:
// node ids, names, values, status and the enums the OPC UA driver (024) uses.
using System;
using System.Globalization;

namespace Opc.UaFx
{
    public enum OpcDataType { Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime }

    [Flags]
    public enum OpcNodeCategory { Objects = 1, Variables = 2, Methods = 4, Views = 8 }

    public enum OpcAttribute { NodeId, BrowseName, DisplayName, Value, DataType, ArrayDimensions, AccessLevel, UserAccessLevel }

    /// <summary>A node id "ns=N;s=text" or "ns=N;i=number".</summary>
    public sealed class OpcNodeId
    {
        public OpcNodeId(object value, int namespaceIndex)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
            NamespaceIndex = namespaceIndex;
        }

        public int NamespaceIndex { get; }
        public object Value { get; }

        public static OpcNodeId Parse(string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            int ns = 0;
            string rest = text;
            if (rest.StartsWith("ns=", StringComparison.OrdinalIgnoreCase))
            {
                int semicolon = rest.IndexOf(';');
                if (semicolon < 0) throw new FormatException("Invalid node id: " + text);
                ns = int.Parse(rest.Substring(3, semicolon - 3), CultureInfo.InvariantCulture);
                rest = rest.Substring(semicolon + 1);
            }
            // Only numeric (i=) and string (s=) identifiers parse here; the OPC UA string form
            // also has Guid (g=) and ByteString (b=) identifiers, which this stub rejects with
            // FormatException.
            if (rest.StartsWith("i=", StringComparison.Ordinal))
                return new OpcNodeId(uint.Parse(rest.Substring(2), CultureInfo.InvariantCulture), ns);
            if (rest.StartsWith("s=", StringComparison.Ordinal))
                return new OpcNodeId(rest.Substring(2), ns);
            throw new FormatException("Invalid node id: " + text);
        }

        public override bool Equals(object obj) => obj is OpcNodeId other && other.NamespaceIndex == NamespaceIndex && Equals(other.Value, Value);
        public override int GetHashCode() => NamespaceIndex ^ Value.GetHashCode();
        /// <summary>
        /// Namespace 0 is still printed, as in "ns=0;i=85", while the OPC UA string form leaves it
        /// out and writes "i=85".
        /// </summary>
        public override string ToString() => "ns=" + NamespaceIndex.ToString(CultureInfo.InvariantCulture) + (Value is string ? ";s=" : ";i=") + Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public sealed class OpcName
    {
        public OpcName(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public sealed class OpcStatus
    {
        public static readonly OpcStatus Good = new OpcStatus(true, "Good");
        public OpcStatus(bool isGood, string description) { IsGood = isGood; Description = description; }
        public bool IsGood { get; }
        public bool IsBad => !IsGood;
        public string Description { get; }
    }

    public class OpcValue
    {
        public OpcValue(object value, OpcStatus status = null, DateTime? sourceTimestamp = null)
        {
            Value = value;
            Status = status ?? OpcStatus.Good;
            SourceTimestamp = sourceTimestamp;
        }
        public object Value { get; }
        public OpcStatus Status { get; }
        public DateTime? SourceTimestamp { get; }
    }

    public sealed class OpcHistoryValue : OpcValue
    {
        public OpcHistoryValue(object value, DateTime sourceTimestamp) : base(value, null, sourceTimestamp) { }
    }

    public sealed class OpcAttributeInfo
    {
        public OpcAttributeInfo(OpcValue value) { Value = value; }
        public OpcValue Value { get; }
    }

    public sealed class OpcDataTypeInfo
    {
        public OpcDataTypeInfo(OpcDataType underlyingType) { UnderlyingType = underlyingType; }
        public OpcDataType UnderlyingType { get; }
    }
}

namespace Opc.Ua
{
    public static class ObjectIds
    {
        public static readonly Opc.UaFx.OpcNodeId ObjectsFolder = new Opc.UaFx.OpcNodeId(85u, 0);
    }
}
