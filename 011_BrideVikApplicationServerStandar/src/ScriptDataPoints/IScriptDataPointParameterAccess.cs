using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    /// <summary>
    /// Lets scripts read and write data point values without registering the data points first.
    /// Reads and writes data points directly by name for script data points.
    /// </summary>
    public interface IScriptDataPointParameterAccess
    {
        /// <summary>
        /// Returns the current values of the requested data points (for non-existant data points an empty value is returned)
        /// (data is read directly from the server without a previous 'registration' of the data point)
        /// </summary>
        Task<StatusValue[]> GetDataPointValuesDirectlyAsync(string[] dataPointNames, object? dataPointAccessContext, CancellationToken cancellationToken);

        /// <summary>
        /// dataPointNames and newValues are passed on as they are, so callers should keep them the
        /// same length and in matching order.
        /// newValues pairs with dataPointNames by index, so both arrays need the same length.
        /// </summary>
        Task<SetValuesResult> SetDataPointValuesDirectlyAsync(string[] dataPointNames, string[] newValues, object? dataPointAccessContext, CancellationToken cancellationToken);
    }
}
