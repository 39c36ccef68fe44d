/*
 * One chart category, made of a display name id and a color, both held as strings.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ChartCategoryDescription
  {
    [DataMember]
    public string DisplayNameId { get; set; }
    [DataMember]
    public string Color { get; set; }
  }
}
