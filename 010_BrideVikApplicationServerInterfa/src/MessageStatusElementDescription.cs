/*
 * Serializable layout element adding no members to LayoutPanelElementDescription.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class MessageStatusElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescription
  {
  }
}
