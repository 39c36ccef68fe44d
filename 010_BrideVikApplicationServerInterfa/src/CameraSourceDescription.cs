using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  /// <summary>
  /// A camera source of the app's camera configuration.
  /// </summary>
  [DataContract]
  public class CameraSourceDescription
  {
  }
}
