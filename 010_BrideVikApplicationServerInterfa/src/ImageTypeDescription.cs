/*
 * A named list of value-to-image mappings, the image counterpart of ColorTypeDescription but
 * without a compare type.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ImageTypeDescription
  {
    [DataMember]
    public string TypeName { get; set; }
    [DataMember]
    public ImageConditionDescription[] Images { get; set; }
  }
}
