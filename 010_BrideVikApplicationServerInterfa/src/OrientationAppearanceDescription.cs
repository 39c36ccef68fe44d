/*
 * Orientation of an appearance and its item extent, both nullable.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class OrientationAppearanceDescription
  {
    [DataMember]
    public OrientationType? Orientation { get; set; }
    [DataMember]
    public double? ItemExtent { get; set; }
  }
}
