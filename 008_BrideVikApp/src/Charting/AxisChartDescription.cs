/*
 * Holds the fixed settings of a line or bar chart: its chart type, data series, horizontal and
 * vertical axes and two flags for category colors and a category-name legend. The constructor
 * rejects pie charts and null series or horizontal axis before storing anything else, and all
 * properties are read-only afterwards.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Describes a line/bar/pie chart.
    /// </summary>
    public class AxisChartDescription
    {
        // Passed in constructor.
        public ChartNumericAxisDescription VerticalAxis { get; }
        public ChartType ChartType { get; }
        public bool HasCustomCategoryColors { get; }
        public bool HasLegendForCategoryNames { get; }
        public ChartSeriesDataDescription[] ChartSeries { get; }
        public HorizontalAxisDescription HorizontalAxis { get; }

        public AxisChartDescription(
            ChartType chartType,
            ChartSeriesDataDescription[] chartSeries,
            HorizontalAxisDescription horizontalAxis,
            ChartNumericAxisDescription verticalAxis,
            bool hasCustomCategoryColors,
            bool hasLegendForCategoryNames)
        {
            ChartType = chartType;
            // The pie check runs before the null checks, so a pie chart with null series throws
            // NotSupportedException rather than ArgumentNullException.
            if (chartType == ChartType.Pie)
            {
                throw new NotSupportedException("PieChart not supported here");
            }

            if (chartSeries == null) throw new ArgumentNullException(nameof(chartSeries));
            if (horizontalAxis == null) throw new ArgumentNullException(nameof(horizontalAxis));

            // The array is stored by reference, so later changes to its elements by the caller
            // show through ChartSeries.
            ChartSeries = chartSeries;
            HorizontalAxis = horizontalAxis;
            // Unlike the series and horizontal axis, the vertical axis is not checked and may be
            // stored as null.
            VerticalAxis = verticalAxis;
            HasCustomCategoryColors = hasCustomCategoryColors;
            HasLegendForCategoryNames = hasLegendForCategoryNames;
        }
    }
}
