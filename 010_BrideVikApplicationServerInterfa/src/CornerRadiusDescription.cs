/*
 * Radii for the four corners, listed clockwise from top left; the contract namespace is fixed to
 * the ".Data" sub-namespace, so serialized peers must use that namespace rather than the CLR one.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Interfaces.Data")]
  public class CornerRadiusDescription
  {
    [DataMember]
    public double TopLeft { get; set; }
    [DataMember]
    public double TopRight { get; set; }
    [DataMember]
    public double BottomRight { get; set; }
    [DataMember]
    public double BottomLeft { get; set; }
  }
}
