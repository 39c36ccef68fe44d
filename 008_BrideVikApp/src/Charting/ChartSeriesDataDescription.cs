/*
 * Immutable data for one series: its points, its own vertical axis, and its display and legend
 * settings; lineColor is exposed as Color. Only the point array is checked for null. The range
 * code reads the first and last points and the zoomer checks every point.
 * CreateCommonVerticalAxisDescription dereferences VerticalAxis on every series.
 */
using System;

namespace BrideVik.App.Charting
{
    public class ChartSeriesDataDescription
    {
        public ChartNumericAxisDescription VerticalAxis { get; }
        public ChartPoint[] ChartPoints { get; }
        public string DisplayName { get; }
        public string Color { get; }
        public string UnitName { get; }
        public string NumberFormat { get; }
        public bool IsVisibleInLegend { get; }

        public ChartSeriesDataDescription(
            ChartNumericAxisDescription verticalAxis, 
            ChartPoint[] chartPoints,
            string displayName, 
            string lineColor,
            string unitName,
            string numberFormat,
            bool isVisibleInLegend)
        {
            if (chartPoints == null)
                throw new ArgumentNullException(nameof(chartPoints));

            VerticalAxis = verticalAxis;
            ChartPoints = chartPoints;
            DisplayName = displayName;
            Color = lineColor;
            UnitName = unitName;
            NumberFormat = numberFormat;
            IsVisibleInLegend = isVisibleInLegend;
        }
    }
}
