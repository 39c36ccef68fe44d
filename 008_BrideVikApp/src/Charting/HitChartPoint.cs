/*
 * Holds a series index together with one chart point, both set once in the constructor and
 * read-only afterwards.
 */
namespace BrideVik.App.Charting
{
    public class HitChartPoint
    {
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        public int SeriesIndex { get; }
        public ChartPoint ChartPoint { get; }

        public HitChartPoint(int seriesIndex, ChartPoint chartPoint)
        {
            SeriesIndex = seriesIndex;
            this.ChartPoint = chartPoint;
        }
    }
}
