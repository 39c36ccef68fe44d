/*
 * Pairs a stored value string with a display label, and lists the three node addressing modes as
 * such pairs.
 */
using System.Collections.Generic;

namespace BrideVik.Online.OpcUa.Standard
{
  public class OpcStandardValue
  {
    public string Value { get; private set; }
    public string DisplayName { get; private set; }

    public OpcStandardValue(string value, string displayName)
    {
      this.Value = value;
      this.DisplayName = displayName;
    }

    public static IEnumerable<OpcStandardValue> GetAddressingModeValues()
    {
      // Each call builds a new list in this order; each value is the addressing mode's enum name
      // as text.
      var result = new List<OpcStandardValue>()
      {
        new OpcStandardValue(NodeAddressingMode.DisplayName.ToString(), "Display name path (localized)"),
        new OpcStandardValue(NodeAddressingMode.NodeId.ToString(), "Node ID (fast)"),
        new OpcStandardValue(NodeAddressingMode.BrowseName.ToString(), "Browse name path (non-localized)")
      };

      return result;
    }
  }
}
