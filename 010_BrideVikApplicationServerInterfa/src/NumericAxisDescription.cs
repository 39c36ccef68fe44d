/*
 * Describes a numeric axis. Its display name, minimum, maximum, number format and unit each appear
 * twice, as a fixed value and as a data point name, next to a configuration mode; minimum and
 * maximum may be null, and EnforceUserMinMax is a separate flag.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class NumericAxisDescription
  {
    [DataMember]
    public ConfigurationMode ConfigurationMode { get; set; }
    [DataMember]
    public string DisplayNameId { get; set; }
    [DataMember]
    public string DisplayNameDataPoint { get; set; }
    [DataMember]
    public bool HideDisplayNameInAxisLabel { get; set; }
    [DataMember]
    public double? MinValue { get; set; }
    [DataMember]
    public string MinValueDataPoint { get; set; }
    [DataMember]
    public double? MaxValue { get; set; }
    [DataMember]
    public string MaxValueDataPoint { get; set; }
    [DataMember]
    public bool EnforceUserMinMax { get; set; }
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
