/*
 * Settings for one screen group type: zoom factor, minimum screen width, designer screen height
 * and the id of its root view.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ScreenGroupDescription
  {
    [DataMember]
    public string ScreenGroupType { get; set; }
    [DataMember]
    public double ZoomFactor { get; set; }
    [DataMember]
    public int MinScreenWidth { get; set; }
    [DataMember]
    public int DesignerScreenHeight { get; set; }
    [DataMember]
    public string RootViewId { get; set; }
  }

}
