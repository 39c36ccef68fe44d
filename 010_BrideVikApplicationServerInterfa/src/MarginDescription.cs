/*
 * Margins for the four sides as doubles; like CornerRadiusDescription, its contract namespace is
 * fixed to the ".Data" sub-namespace.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Interfaces.Data")]
  public class MarginDescription
  {
    [DataMember]
    public double Left { get; set; }
    [DataMember]
    public double Right { get; set; }
    [DataMember]
    public double Top { get; set; }
    [DataMember]
    public double Bottom { get; set; }
  }
}
