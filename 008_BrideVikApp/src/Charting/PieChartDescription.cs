using System.Collections.Generic;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// A collection of pie chart segmetn descriptions
    /// </summary>
    public sealed class PieChartDescription
    {
        /// <summary>
        /// Pie segments
        /// </summary>
        public IEnumerable<PieChartSegmentDescription> Segments { get;}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="segments">Pie segment collection</param>
        public PieChartDescription(IEnumerable<PieChartSegmentDescription> segments)
        {
            // Stored as given without copying, so every reader enumerates the same sequence.
            Segments = segments;
        }
    }
}
