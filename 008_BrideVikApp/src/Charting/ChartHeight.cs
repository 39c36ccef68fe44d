namespace BrideVik.App.Charting
{
    /// <summary>
    /// Chart height description. In case this object is used to define annotation height, it means the height of the annotation part of the chart.
    /// </summary>
    public sealed class ChartHeight
    {
        /// <summary>
        /// Minimum chart height.
        /// </summary>
        public double MinHeight { get; }

        /// <summary>
        /// Automatically calculated chart height.
        /// </summary>
        public double AutoHeight { get; }

        /// <summary>
        /// New instance of this class.
        /// </summary>
        /// <param name="minHeight">Minimum height.</param>
        /// <param name="autoHeight">Automatically calculated height.</param>
        public ChartHeight(double minHeight, double autoHeight)
        {
            // Both values are stored unchecked, and nothing enforces MinHeight ≤ AutoHeight.
            MinHeight = minHeight;
            AutoHeight = autoHeight;
        }

        /// <summary>
        /// New instance of this class.
        /// </summary>
        /// <param name="height">Height value to be used for both min and auto height.</param>
        public ChartHeight(double height)
        {
            // For charts with one fixed height, as the pie chart returns from GetDesiredHeight.
            MinHeight = height;
            AutoHeight = height;
        }
    }
}
