using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageListPanelDescription : PanelBaseDescription
  {
    [DataMember]
    public StatusDisplayElementDescription[] StatusDisplayElements { get; set; }
  }
}
