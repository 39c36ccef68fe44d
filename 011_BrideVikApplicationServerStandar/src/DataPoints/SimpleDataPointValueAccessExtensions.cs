/*
 * Extension methods that run the synchronous read and write calls of an
 * ISimpleDataPointValueAccess on the thread pool. They let the await observe a cancellation token
 * through WithCancellation. Any exception is turned into a failure value instead of being thrown
 * to the caller.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal static class SimpleDataPointValueAccessExtensions
    {
        #region Public Methods

        public static async Task<StatusValue[]> GetDataPointValuesDirectlyAsync([NotNull] this ISimpleDataPointValueAccess simpleDataPointValueAccess, string[] dataPointNames, CancellationToken cancellationToken)
        {
            if (simpleDataPointValueAccess == null)
            {
                throw new ArgumentNullException(nameof(simpleDataPointValueAccess));
            }

            try
            {
                // ReadValues is synchronous, so Task.Run keeps it off the calling thread while the
                // token is observed.
                return await Task.Run(() => simpleDataPointValueAccess.ReadValues(dataPointNames)).WithCancellation(cancellationToken);
            }
            catch (Exception)
            {
                // On any failure the caller still gets one NotAvailable status per requested name,
                // so the result stays aligned by index with dataPointNames.
                return dataPointNames.Select(a => new StatusValue { AccessState = AccessState.NotAvailable }).ToArray();
            }
        }

        public static async Task<SetValuesResult> SetDataPointValuesDirectlyAsync([NotNull] this ISimpleDataPointValueAccess simpleDataPointValueAccess, string[] dataPointNames, string[] newValues, CancellationToken cancellationToken)
        {
            if (simpleDataPointValueAccess == null)
            {
                throw new ArgumentNullException(nameof(simpleDataPointValueAccess));
            }

            try
            {
                return await Task.Run(() => simpleDataPointValueAccess.WriteValues(dataPointNames, newValues)).WithCancellation(cancellationToken);
            }
            catch (Exception e)
            {
                // An exception becomes an Error result carrying the exception message.
                return SetControlValuesResultHelper.CreateErrorResult(e.Message, SetControlValuesResult.Error);
            }
        }

        #endregion Public Methods
    }
}
