/*
 * Display data of one message: id, number, text id, and one format string per message parameter.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageDisplayDescription
  {
    [DataMember]
    public long MessageId { get; set; }
    [DataMember]
    public int Number { get; set; }
    [DataMember]
    public string MessageTextId { get; set; }
    [DataMember]
    public string[] MessageParameterFormats { get; set; }
  }
}
