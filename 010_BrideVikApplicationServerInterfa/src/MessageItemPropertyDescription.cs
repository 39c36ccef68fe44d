/*
 * One property of a message item, made of its id, the text id for its name, and the description of
 * how its value is displayed.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageItemPropertyDescription
  {
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public string NameTextId { get; set; }
    [DataMember]
    public StatusDisplayTextDescription ValueDescription { get; set; }

  }
}
