/*
 * Display data of one message class: its numeric id, text id and integer priority.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageClassDisplayDescription
  {
    [DataMember]
    public long ClassId { get; set; }
    [DataMember]
    public string TextId { get; set; }
    [DataMember]
    public int Priority { get; set; }
  }
}
