using System.Collections.Generic;
using Opc.UaFx;
using Opc.UaFx.Client;

namespace BrideVik.Online.OpcUa.Standard
{
  /// <summary>
  /// Caches each data type under the string form of its data type id, so a repeated id is resolved
  /// only once per provider.
  /// </summary>
  public sealed class OpcUaDataTypeProvider
  {
    private readonly Dictionary<string, OpcDataType> m_DataTypes;

    /// <summary>
    /// The client is only null-checked and not kept; lookups read everything from the node that is
    /// passed in.
    /// </summary>
    public OpcUaDataTypeProvider(OpcClient opcClient)
    {
      if (opcClient == null)
        throw new System.ArgumentNullException(nameof(opcClient));

      this.m_DataTypes = new Dictionary<string, OpcDataType>();
    }

    public OpcDataType GetDataType(OpcVariableNodeInfo node)
    {
      string dataTypeId = node.DataTypeId.ToString();

      // The lock makes the lookup and insert one step, so two threads never both add the same id
      // and make Add throw.
      lock (this)
      {
        // Get the known data type from cache if exists.
        if (!m_DataTypes.TryGetValue(dataTypeId, out var value))
        {
          // Value was not found in our table. Take it from the node's data type.
          value = node.DataType.UnderlyingType;

          // Add data value to table for next queries.
          m_DataTypes.Add(dataTypeId, value);
          return value;
        }

        return value;
      }
    }
  }
}
