using System.Collections.Generic;
using System.Linq;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Results of a chart description creation operation.
    /// </summary>
    public class CreateDescriptionResult
    {
        /// <summary>
        /// Description.
        /// </summary>
        public object Description { get; }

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
                // True as soon as any series has a result other than Succeeded, including
                // NoDataAvailable.
                return SeriesResults.Any(a => !a.IsSucceeded);
            }
        }

        /// <summary>
        /// New instance.
        /// </summary>
        /// <param name="description">Description.</param>
        /// <param name="seriesResults">Creation results of each chart series.</param>
        public CreateDescriptionResult(object description, IEnumerable<CreateSeriesResult> seriesResults)
        {
            Description = description;
            SeriesResults = seriesResults;
        }
    }
}
