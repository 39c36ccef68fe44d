using System.Threading;
using System.Threading.Tasks;
#nullable enable

namespace BrideVik.ApplicationServer.Standard.ScriptDataPoints
{
    /// <summary>
    /// Lets scripts read and write data point values without registering the data points first.
    /// </summary>
    public interface IScriptDataPointParameterAccess
    {
        /// <summary>
        /// Returns the current values of the requested data points (for non-existant data points an empty value is returned)
        /// (data is read directly from the server without a previous 'registration' of the data point)
        /// </summary>
        Task<Interfaces.StatusValue[]> GetDataPointValuesDirectlyAsync(string[] dataPointNames, object? dataPointAccessContext, CancellationToken cancellationToken);

        /// <summary>
        /// dataPointNames and newValues are passed on as they are, so callers should keep them the
        /// same length and in matching order.
        /// </summary>
        Task<Interfaces.SetValuesResult> SetDataPointValuesDirectlyAsync(string[] dataPointNames, string[] newValues, object? dataPointAccessContext, CancellationToken cancellationToken);
    }
}
