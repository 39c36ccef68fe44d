/*
 * A data contract that carries the app's camera sources as a single array.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class CameraConfigurationData
  {
    [DataMember]
    public CameraSourceDescription[] CameraSources { get; set; }
  }
}
