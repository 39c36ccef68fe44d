/*
 * Describes one chart series. SeriesDataPoint names the data point that supplies the values.
 * Color, number format and unit name each come in pairs of a literal string and a data point name,
 * and ConfigurationMode applies alongside them.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ChartSeriesDescription
  {
    [DataMember]
    public string SeriesDataPoint { get; set; }
    /// <summary>
    /// The time zone type of the series data point; Local is the zero default.
    /// </summary>
    [DataMember]
    public DataPointTimeZoneType SeriesDataPointTimeZoneType { get; set; }
    [DataMember]
    public TextDescription TextDescription { get; set; }
    [DataMember]
    public ConfigurationMode ConfigurationMode { get; set; }
    [DataMember]
    public string Color { get; set; }
    [DataMember]
    public string ColorDataPoint { get; set; }
    [DataMember]
    public bool IsHiddenInLegend { get; set; }
    [DataMember]
    public VisibilityDescription VisibilityDescription { get; set; }
    [DataMember]
    public string NumberFormat { get; set; }
    [DataMember]
    public string NumberFormatDataPoint { get; set; }
    [DataMember]
    public string UnitName { get; set; }
    [DataMember]
    public string UnitNameDataPoint { get; set; }
    [DataMember]
    public NumericAxisDescription VerticalAxisDescription { get; set; }
  }
}
