/*
 * Settings of a message list: its data point name, and a status text type and a detail entry, each
 * with a flag that says whether it is used.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageListDescription
  {
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public bool IsStatusTextTypeUsed { get; set; }
    [DataMember]
    public string StatusTextType { get; set; }
    [DataMember]
    public bool IsDetailEntryUsed { get; set; }
  }
}
