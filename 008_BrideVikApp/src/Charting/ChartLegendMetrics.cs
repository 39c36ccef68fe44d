namespace BrideVik.App.Charting
{
    /// <summary>
    /// Contains size data for legends
    /// </summary>
    public class ChartLegendMetrics
    {
        /// <summary>
        /// Total height of legend items on one row
        /// </summary>
        public double ItemHeight { get; }

        /// <summary>
        /// Height of a text
        /// </summary>
        public double TextHeight { get; }

        /// <summary>
        /// Size of the color box
        /// </summary>
        public double BoxExtent { get; }

        /// <summary>
        /// Space between a text and color box
        /// </summary>
        public double BoxToTextExtent { get; }

        /// <summary>
        /// Values are stored as given. GetLegendItemMetrics derives all four from one measured text
        /// height: a height of 20 gives item height 36, text height 20, box 10 and gap 5.
        /// </summary>
        public ChartLegendMetrics(double itemHeight, double textHeight, double boxExtent, double boxToTextExtent)
        {
            ItemHeight = itemHeight;
            TextHeight = textHeight;
            BoxExtent = boxExtent;
            BoxToTextExtent = boxToTextExtent;
        }
    }
}
