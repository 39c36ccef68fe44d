/*
 * Display data of one message group: numeric id and text id.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageGroupDisplayDescription
  {
    [DataMember]
    public long GroupId { get; set; }
    [DataMember]
    public string TextId { get; set; }
  }
}
