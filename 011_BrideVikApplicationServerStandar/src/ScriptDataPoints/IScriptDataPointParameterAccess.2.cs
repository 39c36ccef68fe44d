using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints {
  /// <summary>
  /// Reads and writes data points directly by name for script data points.
  /// </summary>
  public interface IScriptDataPointParameterAccess {
    Task<StatusValue[]> GetDataPointValuesDirectlyAsync( string[] dataPointNames, object dataPointContext, CancellationToken cancellationToken );

    /// <summary>
    /// newValues pairs with dataPointNames by index, so both arrays need the same length.
    /// </summary>
    Task<SetValuesResult> SetDataPointValuesDirectlyAsync( string[] dataPointNames, string[] newValues, object dataPointContext, CancellationToken cancellationToken );
  } // interface
}
