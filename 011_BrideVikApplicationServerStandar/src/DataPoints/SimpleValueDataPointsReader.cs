/*
 * Front end for reading simple-value online datapoints. It offers a blocking and an awaitable
 * entry point, and both hand the array to GenericDataPointsReader with the timeout and an optional
 * origin name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public static class SimpleValueDataPointsReader
    {
        #region Public Methods

        /// <summary>
        /// gets the datapoint values without blocking - should be used in UI Thread
        /// </summary>
        public static void GetValues(IEnumerable<SimpleValueOnlineDataPoint> onlineDataPoints, int timeoutInMilliseconds, string originName = null)
        {
            // The wait itself has no cancellation; the only limit passed down is the timeout given
            // to the reader. Exceptions are traced, not rethrown.
            using (var awaitHelper = new AwaitWithoutSynchronizationContextHelper())
            {
                var task = GetValuesAsync(onlineDataPoints, timeoutInMilliseconds, originName);
                try
                {
                    awaitHelper.Await(task, CancellationToken.None);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// gets the datapoint values asynchronously
        /// </summary>
        public static async Task GetValuesAsync(IEnumerable<SimpleValueOnlineDataPoint> onlineDataPoints, int timeoutInMilliseconds, string originName = null)
        {
            // Null or empty input returns at once. ConfigureAwait(false) lets the continuation run
            // without the captured context.
            var dataPoints = onlineDataPoints?.ToArray();
            if ((dataPoints == null) || !dataPoints.Any())
            {
                return;
            }

            await GenericDataPointsReader.GetValuesAsync(dataPoints, timeoutInMilliseconds, originName).ConfigureAwait(false);
        }

        #endregion Public Methods
    }
}
