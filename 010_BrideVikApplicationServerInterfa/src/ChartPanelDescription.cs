/*
 * Chart panel description that extends PanelBaseDescription with the chart type, series,
 * categories, time axis and legend flags; DescriptionUtilities lists it as a known layout element
 * type.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ChartPanelDescription : PanelBaseDescription
  {
    [DataMember]
    public ChartType ChartType { get; set; }
    [DataMember]
    public ChartSeriesDescription[] ChartSeries { get; set; }
    [DataMember]
    public ChartCategoriesDescription CategoriesDescription { get; set; }
    [DataMember]
    public TimeAxisDescription TimeAxisDescription { get; set; }
    [DataMember]
    public bool HasCustomCategoryColors { get; set; }
    [DataMember]
    public bool HasLegendForCategoryNames { get; set; }
  }
}
