/*
 * Internal access to cached data point values within an access context. Reads take a flag that
 * disables automatic polling and an optional timeout override; writes run asynchronously and
 * accept cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal interface ISimpleValueDataPointCache
    {
        StatusValue[] ReadValues(string[] dataPoints, DataPointAccessContext context, bool isAutomaticPollingDisabled, int? customTimeoutInMilliseconds);

        Task<SetValuesResult> WriteValuesAsync(string[] dataPointNames, [NotNull] string[] newValues, DataPointAccessContext context, CancellationToken cancellationToken);
    }
}
