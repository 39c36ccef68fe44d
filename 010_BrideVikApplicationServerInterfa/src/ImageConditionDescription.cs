/*
 * Maps one string value to the id of the image for that value.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ImageConditionDescription
  {
    [DataMember]
    public string Value { get; set; }
    [DataMember]
    public string ImageId { get; set; }
  }
}
