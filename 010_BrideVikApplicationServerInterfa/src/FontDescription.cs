/*
 * A font name together with the files that make it up, each carried inline.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class FontDescription
  {
    [DataMember]
    public string FontName { get; set; }
    [DataMember]
    public FileDataDescription[] Files { get; set; }
  }
}
