/*
 * One file carried inline, with its name, attributes and contents all as strings, so binary
 * contents have to be text-encoded.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class FileDataDescription
  {
    [DataMember]
    public string FileName { get; set; }
    [DataMember]
    public string FileAttributes { get; set; }
    [DataMember]
    public string FileData { get; set; }

  }
}
