/*
 * Describes one data point that a system end point offers: its name, data type and source value
 * type, and how it turns into a DataPointData. ToDataPointData uses the name as both the Name and
 * the Address and leaves SourceValueType out.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;
using BrideVik.ApplicationServer.Standard.RecipeHandling;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.SystemEndPointAdapters
{
  public class SystemDataPointData
  {
    public string Name { get; }
    public DataPointDataType Type { get; }
    public SourceValueType SourceValueType { get; }

    public SystemDataPointData(
       [NotNull] string name,
       DataPointDataType type,
       SourceValueType sourceValueType)
    {
      // The name is required because it becomes both the name and the address of the converted
      // data point.
      Name = name ?? throw new ArgumentNullException(nameof(name));
      Type = type;
      SourceValueType = sourceValueType;
    }

    /// <summary>
    /// Convert to classic DataPointData
    /// </summary>
    public DataPointData ToDataPointData()
    {
      // Address is the name, which matches the address-based identification that
      // SystemEndPointAdapterWrapper reports.
      return new DataPointData
      {
        Name = this.Name,
        Address = this.Name,
        Type = this.Type
      };
    }
  }
}
