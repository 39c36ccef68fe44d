/*
 * The size of a grid row or column, given as a value plus the unit that tells how to read it; the
 * contract namespace is fixed to the ".Data" sub-namespace.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Interfaces.Data")]
  public class LayoutGridLengthDescription
  {
    [DataMember]
    public LayoutGridUnitType GridUnitType { get; set; }
    [DataMember]
    public double Value { get; set; }
  }
}
