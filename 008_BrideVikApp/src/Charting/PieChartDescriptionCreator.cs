/*
 * Builds a pie chart description from the first series of a chart panel description. The series
 * data comes from ChartDescriptionCreatorHelper with ChartType.Pie. Each resulting chart point
 * becomes one segment carrying its color, label, share of the total and a formatted value text.
 * The method returns null when there is no first series or it has no data point name. When series
 * data creation fails, it returns a result with a null description and one failed series entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using System.Globalization;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Helper that aids in creation of pie chart description objects
    /// </summary>
    public static class PieChartDescriptionCreator
    {
        /// <summary>
        /// Create a pie chart description that can be used to create a pie chart.
        /// </summary>
        /// <param name="chartPanelDescription">Chart panel description.</param>
        /// <param name="chartDataAccess">Data access to use.</param>
        /// <returns>Description container.</returns>
        public static CreateDescriptionResult CreateDescription(ChartPanelDescription chartPanelDescription, IChartDataAccess chartDataAccess)
        {
            if (chartPanelDescription == null)
            {
                throw new ArgumentNullException(nameof(chartPanelDescription));
            }
            if (chartDataAccess == null)
            {
                throw new ArgumentNullException(nameof(chartDataAccess));
            }

            // Only the first series is read; any further series in the panel description are
            // ignored for pie charts.
            var firstSeries = chartPanelDescription.ChartSeries.FirstOrDefault();
            if (firstSeries == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(firstSeries.SeriesDataPoint))
            {
                return null;
            }
            var seriesResults = new List<CreateSeriesResult>();
            var seriesDescriptionResult = ChartDescriptionCreatorHelper.CreateChartSeriesDataDescription(chartDataAccess, ChartType.Pie, firstSeries, chartPanelDescription.CategoriesDescription, null);
            if (seriesDescriptionResult == null || !seriesDescriptionResult.IsSucceeded)
            {
                // A null helper result is reported as NoChartTypeConversion; otherwise the
                // helper's own failure type is passed through.
                SeriesResultType resultType = seriesDescriptionResult == null ? SeriesResultType.NoChartTypeConversion : seriesDescriptionResult.SeriesResultType; 
                seriesResults.Add(new CreateSeriesResult("dataSeries", resultType));
                return new CreateDescriptionResult(null, seriesResults);
            }
            seriesResults.Add(new CreateSeriesResult("dataSeries", SeriesResultType.Succeeded));
            var dataDescription = seriesDescriptionResult.Data;
            var unitName = dataDescription.UnitName;
            var numberFormatToUse = dataDescription.NumberFormat;
            var segments = new List<PieChartSegmentDescription>();
            var spaceFormatChar = '\u2009';
            // Shares use absolute values, so a negative point still gets a positive slice; for
            // example, Y values 30 and -10 give a sum of 40 and shares of 75% and 25%.
            var sumY = dataDescription.ChartPoints.Select(a => Math.Abs(a.Y)).Sum();
            for (int i = 0; i < dataDescription.ChartPoints.Length; i++)
            {
                var pieChartPoint = dataDescription.ChartPoints[i];                
                var percentage = 0.0;
                var yValue = pieChartPoint.Y;
                // When the sum is zero (all points zero, or no points), every percentage stays 0
                // instead of dividing by zero.
                if (sumY != 0)
                {
                    percentage = Math.Abs(yValue) / sumY * 100.0;
                }
                var description = new System.Text.StringBuilder();
                var formattedValueText = ChartDescriptionCreatorHelper.GetFormattedNumericalValue(yValue, numberFormatToUse, CultureInfo.CurrentCulture);
                description.Append(formattedValueText);
                if (!String.IsNullOrEmpty(unitName))
                {
                    // A thin space separates the number from the unit, giving for example "12.5
                    // kg".
                    description.Append(spaceFormatChar);
                    description.Append(unitName);
                }
                // The percentage is rounded to a whole number in the current culture, so a 24.6%
                // share gives a description such as "12.5 kg (25%)".
                description.Append(" (" + percentage.ToString("0", CultureInfo.CurrentCulture) + "%)");
                var segmentDescriptionItem = new PieChartSegmentDescription(pieChartPoint.Color, percentage, pieChartPoint.Label.DisplayText, description.ToString());
                segments.Add(segmentDescriptionItem);
            }
            return new CreateDescriptionResult(new PieChartDescription(segments), seriesResults);
        }
    }

}
