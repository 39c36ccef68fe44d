/*
 * Lets script data points read and write other data points through the owning
 * SimpleValueDataPointCache, and returns failures as results rather than exceptions. Reads run the
 * cache's synchronous read on the thread pool, while writes await the cache's asynchronous write.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal sealed class ScriptDataPointParameterAccess: IScriptDataPointParameterAccess
    {
        private readonly ISimpleValueDataPointCache m_SimpleValueDataPointCache;

        public ScriptDataPointParameterAccess([NotNull] ISimpleValueDataPointCache simpleValueDataPointCache)
        {
            m_SimpleValueDataPointCache = simpleValueDataPointCache ?? throw new ArgumentNullException(nameof(simpleValueDataPointCache));
        }

        /// <summary>
        /// The context object must be a DataPointAccessContext, otherwise the cast throws. On that,
        /// on a null read result or on any other exception, including cancellation, the result is
        /// one Failure status per requested name.
        /// </summary>
        public async Task<StatusValue[]> GetDataPointValuesDirectlyAsync(string[] dataPointNames, object dataPointAccessContext, CancellationToken cancellationToken)
        {
            try
            {
                return await Task.Run<StatusValue[]>(() =>
                {
                    // Passing true disables automatic polling for this read, and null keeps the
                    // cache's default timeout.
                    return m_SimpleValueDataPointCache.ReadValues(dataPointNames, (DataPointAccessContext)dataPointAccessContext, true, null)
                        ?? dataPointNames.Select<string, StatusValue>(a => new StatusValue() { AccessState = AccessState.Failure }).ToArray();
                }, cancellationToken);
            }
            catch (Exception)
            {
                return dataPointNames.Select<string, StatusValue>(a => new StatusValue() { AccessState = AccessState.Failure }).ToArray();
            }
        }

        /// <summary>
        /// Any exception, including a wrong context type or cancellation, becomes an Error result
        /// carrying the exception message.
        /// </summary>
        public async Task<SetValuesResult> SetDataPointValuesDirectlyAsync(string[] dataPointNames, string[] newValues, object dataPointAccessContext, CancellationToken cancellationToken)
        {
            try
            {
                return await m_SimpleValueDataPointCache.WriteValuesAsync(dataPointNames, newValues, (DataPointAccessContext)dataPointAccessContext, cancellationToken);
            }
            catch (Exception ex)
            {
                return SetControlValuesResultHelper.CreateErrorResult(ex.Message);
            }
        }
    }
}
