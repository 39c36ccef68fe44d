using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Results of a drawable chart creation operation.
    /// </summary>
    public class CreateDrawableChartResult
    {
        /// <summary>
        /// Drawable chart.
        /// </summary>
        public IDrawableChart DrawableChart { get; }

        /// <summary>
        /// Creation results of each chart series.
        /// </summary>
        public IEnumerable<CreateSeriesResult> SeriesResults { get; }

        /// <summary>
        /// Is there a series that creation is failed.
        /// </summary>
        public bool HasSeriesErrors
        {
            get
            {
                // A null series collection counts as error-free, so this returns false instead of
                // throwing.
                if (SeriesResults == null)
                {
                    return false;
                }
                return SeriesResults.Any(a => !a.IsSucceeded);
            }
        }

        /// <summary>
        /// Date/time when data have been modified.
        /// </summary>
        public DateTime DataModifiedOn { get; }

        /// <summary>
        /// Can the chart be displayed. Doesn't consider a situation that there is a series with no data.
        /// </summary>
        public bool CanDisplayChart
        {
            get
            {
                // No series results at all, whether null or empty, counts as displayable.
                if (SeriesResults == null || !SeriesResults.Any())
                {
                    return true;
                }
                // At least one series must have succeeded. Every other series must then be
                // Succeeded or NoDataAvailable, so any other result type blocks display. If all
                // series are NoDataAvailable, the result is false.
                if (SeriesResults.Any(a => a.IsSucceeded))
                {
                    return SeriesResults.All(a => a.ResultType == SeriesResultType.NoDataAvailable || a.ResultType == SeriesResultType.Succeeded);
                }
                return false;
            }
        }

        /// <summary>
        /// X axis time range
        /// </summary>
        public TimeAxisRange TimeAxisRange { get; }

        /// <summary>
        /// New instance.
        /// </summary>
        /// <param name="drawableChart">Drawable chart.</param>
        /// <param name="seriesResults">Creation results of each chart series.</param>
        /// <param name="dataModifiedOn">Date/time when data have been modified.</param>
        /// <param name="timeAxisRange">Time range</param>
        public CreateDrawableChartResult(IDrawableChart drawableChart, IEnumerable<CreateSeriesResult> seriesResults, DateTime dataModifiedOn, TimeAxisRange timeAxisRange)
        {
            DrawableChart = drawableChart;
            SeriesResults = seriesResults;
            DataModifiedOn = dataModifiedOn;
            TimeAxisRange = timeAxisRange;
        }
    }
}
