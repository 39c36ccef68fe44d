/*
 * Chart categories together with the ConfigurationMode that applies to them; Constant is that
 * mode's zero default.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ChartCategoriesDescription
  {
    [DataMember]
    public ConfigurationMode ConfigurationMode { get; set; }
    [DataMember]
    public ChartCategoryDescription[] Categories { get; set; }
  }
}
