/*
 * Describes a time axis. Minimum interval, maximum interval, number format and unit each appear
 * twice, as a fixed value and as a data point name; both intervals are nullable.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class TimeAxisDescription
  {
    [DataMember]
    public ConfigurationMode ConfigurationMode { get; set; }
    [DataMember]
    public double? MinInterval { get; set; }
    [DataMember]
    public string MinIntervalDataPoint { get; set; }
    [DataMember]
    public double? MaxInterval { get; set; }
    [DataMember]
    public string MaxIntervalDataPoint { get; set; }
    [DataMember]
    public string NumberFormat { get; set; }
    [DataMember]
    public string NumberFormatDataPoint { get; set; }
    [DataMember]
    public string UnitName { get; set; }
    [DataMember]
    public string UnitNameDataPoint { get; set; }
  }
}
