namespace BrideVik.App.Charting
{
    /// <summary>
    /// Data for a single pie chart segment
    /// </summary>
    public class PieChartSegmentDescription
    {
        /// <summary>
        /// Color of this segment
        /// </summary>
        public string Color { get;}

        /// <summary>
        /// Percentage of pie that this segment covers
        /// </summary>
        public double Percentage { get; }

        /// <summary>
        /// Header text for this segment. For example a series name or a category axis label
        /// </summary>
        public string HeaderText { get;}

        /// <summary>
        /// Description for this segment e.g. numeric value
        /// </summary>
        public string DescriptionText { get;}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="color">Segment color</param>
        /// <param name="percentage">Percentage of the pie covered by this segment (0-100)</param>
        /// <param name="headerText">Header text</param>
        /// <param name="descriptionText">Description</param>
        public PieChartSegmentDescription(string color, double percentage, string headerText, string descriptionText)
        {
            // Color stays a string and is converted with new DrawableColor(string) for arcs and
            // legend boxes. Percentage is 0 to 100 and drives the arc sweep: 25 gives 90 degrees.
            Color = color;
            Percentage = percentage;
            HeaderText = headerText;
            DescriptionText = descriptionText;
        }
    }
}
