/*
 * Image payload made of an id, the image data as a string, and its format type.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ImageDescription
  {
    [DataMember]
    public string ImageId { get; set; }
    [DataMember]
    public string ImageData { get; set; }
    [DataMember]
    public ImageFormatType ImageFormatType { get; set; }
  }
}
