/*
 * Builds an AxisChartDescription for one chart panel. Each visible series is turned into point
 * data through ChartDescriptionCreatorHelper. The horizontal axis comes from time or cycle values
 * for analog charts, and from the first series' category labels for all other chart types.
 * Non-analog charts also get one vertical axis that covers every series. A time axis is derived
 * from the series' X extent and the configured or data-point min/max intervals, unless a zoomed
 * range is passed in, which then replaces that whole computation. Every return path hands back the
 * per-series result list, so failed series can be reported even when no chart is produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    public static class AxisChartDescriptionCreator
    {

        /// <summary>
        /// Returns a null description, along with the per-series results, when no series could be
        /// built or no horizontal axis came back. zoomedTimeRange may be null, which means the
        /// range is derived from the data.
        /// </summary>
        public static CreateDescriptionResult CreateDescription(
            ChartPanelDescription chartPanelDescription,
            IChartDataAccess chartDataAccess,
            TimeAxisRange zoomedTimeRange)
        {
            if (chartPanelDescription == null)
                throw new ArgumentNullException(nameof(chartPanelDescription));
            if (chartDataAccess == null)
                throw new ArgumentNullException(nameof(chartDataAccess));

            var chartSeries = new List<ChartSeriesDataDescription>();
            var seriesResults = new List<CreateSeriesResult>();

            if (chartPanelDescription.ChartSeries != null)
            {
                foreach (var serie in chartPanelDescription.ChartSeries)
                {
                    // Hidden series are skipped without an entry in seriesResults, so that list
                    // only reports series that were visible.
                    var isSerieVisible = chartDataAccess.IsVisible(serie.VisibilityDescription);
                    if (isSerieVisible)
                    {
                        var serieResult = ChartDescriptionCreatorHelper.CreateChartSeriesDataDescription(chartDataAccess, chartPanelDescription.ChartType, serie, chartPanelDescription.CategoriesDescription, zoomedTimeRange);

                        var displayName = chartDataAccess.GetText(serie.TextDescription);

                        // A null result is reported as NoChartTypeConversion, while a failed one
                        // keeps its own SeriesResultType. Neither case adds chart data.
                        if (serieResult == null || !serieResult.IsSucceeded)
                        {
                            var seriesResultType = (serieResult == null) ? SeriesResultType.NoChartTypeConversion : serieResult.SeriesResultType;
                            seriesResults.Add(new CreateSeriesResult(displayName, seriesResultType));
                        }
                        else
                        {
                            seriesResults.Add(new CreateSeriesResult(displayName, SeriesResultType.Succeeded));

                            chartSeries.Add(serieResult.Data);
                        }
                    }
                }
            }

            if (chartSeries.Count == 0)
                return new CreateDescriptionResult(null, seriesResults); // Not a single serie to display

            HorizontalAxisDescription horizontalAxis = null;
            // Analog charts get a time or cycle axis. Every other chart type uses category labels
            // read from the first series only, and ChartPoint.Label throws NotSupportedException
            // for points built from a numeric X.
            if (chartPanelDescription.ChartType == ChartType.Analog)
            {
                horizontalAxis = CreateTimeAxisDescription(chartDataAccess, chartPanelDescription.TimeAxisDescription, chartSeries, zoomedTimeRange);
            }
            else
            {
                var axisPoints = chartSeries.First().ChartPoints.Select(a => a.Label).ToArray();
                horizontalAxis = ChartDescriptionCreatorHelper.CreateChartLabelAxisDescription(axisPoints);
            }

            if (horizontalAxis == null)
                return new CreateDescriptionResult(null, seriesResults);

            // Analog charts leave this null, so each series keeps its own VerticalAxis; other
            // chart types share one scale spanning all series.
            ChartNumericAxisDescription verticalAxis = null;
            if (chartPanelDescription.ChartType != ChartType.Analog)
            {
                verticalAxis = CreateCommonVerticalAxisDescription(chartSeries);
            }

            var description = new AxisChartDescription(
                            chartPanelDescription.ChartType, 
                            chartSeries.ToArray(), 
                            horizontalAxis, 
                            verticalAxis, 
                            chartPanelDescription.HasCustomCategoryColors,
                            chartPanelDescription.HasLegendForCategoryNames);

            return new CreateDescriptionResult(description, seriesResults);
        }

        /// <summary>
        /// Merges the series' vertical axes into one. min and max start at the opposite extremes,
        /// so the first series always replaces them; for example, axes 0..10 and -5..8 give -5..10.
        /// Ticks are recomputed for that span, while format, names and the hide flag come from the
        /// first series. An empty sequence makes First throw InvalidOperationException, and
        /// CreateDescription only calls this after checking that its list is non-empty.
        /// </summary>
        public static ChartNumericAxisDescription CreateCommonVerticalAxisDescription(IEnumerable<ChartSeriesDataDescription> chartSeriesDataDescriptions)
        {
            if (chartSeriesDataDescriptions == null)
                throw new ArgumentNullException(nameof(chartSeriesDataDescriptions));

            double min = Double.MaxValue;
            double max = Double.MinValue;
            foreach (var serie in chartSeriesDataDescriptions)
            {
                ChartNumericAxisDescription axis = serie.VerticalAxis;
                if (axis.Min < min)
                {
                    min = axis.Min;
                }
                if (axis.Max > max)
                {
                    max = axis.Max;
                }
            }

            ChartNumericAxisDescription axisDescr = chartSeriesDataDescriptions.First().VerticalAxis;

            var verticalAxis = new ChartNumericAxisDescription(
                min,
                max,
                ChartDescriptionCreatorHelper.CreateChartNumericAxisTickDescriptions(min, max, axisDescr.NumberFormat, CultureInfo.CurrentCulture),
                axisDescr.DisplayName,
                axisDescr.UnitName,
                axisDescr.NumberFormat,
                axisDescr.HideDisplayNameInAxisLabel);

            return verticalAxis;
        }

        /// <summary>
        /// In Time mode the ticks come from the range's own start and end dates, and min and max
        /// are not used. Tick positions go through GetDoubleFromDateTime, the same scale as
        /// ChartPoint.X and TimeAxisRange.Min/Max for timestamped data. Otherwise numeric ticks
        /// between min and max are formatted with numberFormat.
        /// </summary>
        public static AxisTickDescription[] CreateTimeAxisTickDescriptions(double min, double max, TimeAxisRange timeAxisRange, string numberFormat, CultureInfo cultureInfo)
        {
            List<AxisTickDescription> axisTicks = new List<AxisTickDescription>();
            if (timeAxisRange != null && timeAxisRange.DisplayMode == TimeAxisDisplayMode.Time)
            {
                IEnumerable<DateTime> dateTickValues = ChartDescriptionCreatorHelper.GetBestDateTimeTickValues(timeAxisRange);
                TimeChartUnitType timeUnitType = ChartDescriptionCreatorHelper.GetBestUnitType(timeAxisRange);

                var intervalLength = timeAxisRange.EndDateTime - timeAxisRange.StartDateTime;

                foreach (var tickDateTime in dateTickValues)
                {
                    string formattedGridTime = ChartDescriptionCreatorHelper.GetFormattedDateTime(timeUnitType, cultureInfo, tickDateTime, intervalLength);

                    var conXStart = ChartDescriptionCreatorHelper.GetDoubleFromDateTime(tickDateTime);
                    AxisTickDescription axisTickDescription = new AxisTickDescription(conXStart, formattedGridTime);
                    axisTicks.Add(axisTickDescription);
                }
            }
            else
            {
                var intervals = ChartDescriptionCreatorHelper.GetBestNumericTimeTickValues(min, max, numberFormat);
                foreach (var tickValue in intervals)
                {
                    string formattedDouble = ChartDescriptionCreatorHelper.GetFormattedNumericalTimeValue(tickValue, numberFormat, cultureInfo);
                    // A zero tick is always shown as plain "0", whatever numberFormat would
                    // produce for it.
                    if (tickValue == 0.0)
                    {
                        formattedDouble = "0";
                    }
                    AxisTickDescription axisTickDescription = new AxisTickDescription(tickValue, formattedDouble);
                    axisTicks.Add(axisTickDescription);
                }
            }

            return axisTicks.ToArray();
        }

        /// <summary>
        /// Returns null when the panel has no time axis description, which makes CreateDescription
        /// return no chart. In Constant mode the configured values are used. Otherwise min/max
        /// interval, unit and format are read from data points, with the intervals parsed from
        /// invariant-culture strings.
        /// </summary>
        private static HorizontalAxisDescription CreateTimeAxisDescription(IChartDataAccess chartDataAccess, TimeAxisDescription timeAxis, IEnumerable<ChartSeriesDataDescription> chartSeriesDataDescriptions, TimeAxisRange zoomedRange)
        {
            if (chartDataAccess == null)
                throw new ArgumentNullException(nameof(chartDataAccess));

            if (timeAxis == null)
                return null;

            double? minInterval;
            double? maxInterval;
            string unitName;
            string numberFormat;
            if (timeAxis.ConfigurationMode == ConfigurationMode.Constant)
            {
                minInterval = timeAxis.MinInterval;
                maxInterval = timeAxis.MaxInterval;
                unitName = timeAxis.UnitName;
                numberFormat = timeAxis.NumberFormat;
            }
            else
            {
                // A data point value that is not a string becomes null through the as cast.
                string opcMinInterval = chartDataAccess.GetDataPointValue(timeAxis.MinIntervalDataPoint) as string;
                string opcMaxInterval = chartDataAccess.GetDataPointValue(timeAxis.MaxIntervalDataPoint) as string;

                minInterval = ChartDescriptionCreatorHelper.GetDoubleFromInvariantString(opcMinInterval);
                maxInterval = ChartDescriptionCreatorHelper.GetDoubleFromInvariantString(opcMaxInterval);
                unitName = chartDataAccess.GetDataPointValue(timeAxis.UnitNameDataPoint) as string;
                numberFormat = chartDataAccess.GetDataPointValue(timeAxis.NumberFormatDataPoint) as string;
            }

            // A zoomed range replaces the data extent and the configured min/max intervals
            // entirely.
            TimeAxisRange range = zoomedRange;
            if (range == null)
                range = GetAppliedTimeAxisRange(chartSeriesDataDescriptions, minInterval, maxInterval);

            // Date-based axes carry no unit name; it is only kept for numeric cycle axes.
            if (range.DisplayMode == TimeAxisDisplayMode.Time)
            {
                unitName = null;
            }

            var ticks = CreateTimeAxisTickDescriptions(range.Min, range.Max, range, numberFormat, CultureInfo.CurrentCulture);

            // The axis gets no display name, and its Min/Max are in the double scale of the chosen
            // range.
            var chartAxisDescription = new HorizontalAxisDescription(
                range.Min,
                range.Max,
                ticks,
                null,
                unitName,
                numberFormat);

            return chartAxisDescription;
        }

        /// <summary>
        /// Only the first and last point of each series are examined. minX is the smallest first X
        /// and maxX the largest last X across all series that have points. Each DateTime output is
        /// set only when the point that wins carries a timestamp. Series with null or empty point
        /// arrays are ignored; if none has points, both X values are 0 and false is returned.
        /// </summary>
        internal static bool GetMinMaxDateTimeValues(IEnumerable<ChartSeriesDataDescription> chartSeriesDataDescriptions, out double minX, out double maxX, out DateTime? minDateTime, out DateTime? maxDateTime)
        {
            if (chartSeriesDataDescriptions == null)
                throw new ArgumentNullException(nameof(chartSeriesDataDescriptions));

            minDateTime = null;
            maxDateTime = null;

            double? min = null;
            double? max = null;

            foreach (var chartSerieDescription in chartSeriesDataDescriptions)
            {
                if (chartSerieDescription.ChartPoints != null && chartSerieDescription.ChartPoints.Length > 0)
                {
                    ChartPoint first = chartSerieDescription.ChartPoints[0];
                    ChartPoint last = chartSerieDescription.ChartPoints[chartSerieDescription.ChartPoints.Length - 1];

                    if (min == null)
                    {
                        min = first.X;
                        if (first.HasTimeStamp)
                        {
                            minDateTime = first.TimeStamp;
                        }
                    }
                    else
                    {
                        if (min > first.X)
                        {
                            min = first.X;
                            if (first.HasTimeStamp)
                            {
                                minDateTime = first.TimeStamp;
                            }
                        }
                    }

                    if (max == null)
                    {
                        max = last.X;
                        if (last.HasTimeStamp)
                        {
                            maxDateTime = last.TimeStamp;
                        }
                    }
                    else
                    {
                        if (max < last.X)
                        {
                            max = last.X;
                            if (last.HasTimeStamp)
                            {
                                maxDateTime = last.TimeStamp;
                            }
                        }
                    }
                }
            }

            if (min == null)
            {
                minX = 0;
                maxX = 0;
                return false;
            }

            minX = min.Value;
            maxX = max.Value;
            return true;
        }

        /// <summary>
        /// A Time range is built only when both extreme points had timestamps. With no points at
        /// all, the values are 0 and 0 with no dates, giving a Cycles range 0..0 that
        /// EnsureSystemMinInterval turns into 0..0.001.
        /// </summary>
        public static TimeAxisRange GetAppliedTimeAxisRange(IEnumerable<ChartSeriesDataDescription> chartSeriesDataDescriptions, double? minInterval, double? maxInterval)
        {
            double min, max;
            DateTime? minDateTime;
            DateTime? maxDateTime;

            GetMinMaxDateTimeValues(chartSeriesDataDescriptions, out min, out max, out minDateTime, out maxDateTime);

            TimeAxisRange range = null;

            if (minDateTime != null && maxDateTime != null)
            {
                range = new TimeAxisRange(minDateTime.Value, maxDateTime.Value);
            }
            else
            {
                range = new TimeAxisRange(min, max);
            }

            // Configured intervals are applied first and change range in place; the system minimum
            // may then replace it with a new, wider instance.
            EnsureMinMaxInterval(range, minInterval, maxInterval);
            range = EnsureSystemMinInterval(range);
            return range;
        }

        /// <summary>
        /// Missing or non-positive limits are ignored. Min is applied before max, so when both
        /// apply the max limit decides: Cycles 0..50 with min 200 and max 100 becomes 0..200, then
        /// 100..200. In Time mode the limits are hours, matching TimeAxisRange.GetInterval.
        /// </summary>
        private static void EnsureMinMaxInterval(TimeAxisRange range, double? minInterval, double? maxInterval)
        {
            if (minInterval == null && maxInterval == null)
                return;

            if (minInterval != null && minInterval.Value > 0)
            {
                range.ApplyMinInterval(minInterval.Value);
            }
            if (maxInterval != null && maxInterval.Value > 0)
            {
                range.ApplyMaxInterval(maxInterval.Value);
            }
        }

        /// <summary>
        /// Returns the same instance when the span is wide enough and a new one otherwise, which
        /// lets TimeAxisZoomer detect a change with Equals. A Time range shorter than one second
        /// becomes a one-second window centred on its midpoint. For example, a 0.4 s range becomes
        /// start-0.3 s..start+0.7 s.
        /// </summary>
        public static TimeAxisRange EnsureSystemMinInterval(TimeAxisRange range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            if (range.DisplayMode == TimeAxisDisplayMode.Time)
            {
                int minIntervalSeconds = 1;
                var timeAxisInterval = range.EndDateTime - range.StartDateTime;
                TimeSpan systemMinInterval = new TimeSpan(0, 0, minIntervalSeconds);

                if (timeAxisInterval < systemMinInterval)
                {
                    var mid = range.StartDateTime.AddTicks(timeAxisInterval.Ticks / 2);

                    var start = mid.AddTicks(-systemMinInterval.Ticks / 2);
                    var end = mid.AddTicks(systemMinInterval.Ticks / 2);

                    return new TimeAxisRange(start, end);
                }
            }
            else
            {
                // For numeric ranges the minimum span scales with the midpoint: a width under 5%
                // of |mid| is widened to mid ± 5%. For example, 100..104 (mid 102, span 5.1)
                // becomes 96.9..107.1. Any range whose midpoint lies within 0.0001 of zero,
                // whatever its width (such as -50..50), is replaced by 0..0.001.
                var sum = range.EndValue + range.StartValue;
                var mid = sum / 2;

                if (Math.Abs(mid) < 0.0001)
                {
                    return new TimeAxisRange(0, 0.001);
                }

                var span = Math.Abs(mid * 0.05);
                var interval = range.EndValue - range.StartValue;
                if (interval < span)
                {
                    var start = mid - span;
                    var end = mid + span;
                    return new TimeAxisRange(start, end);
                }
            }

            return range;
        }
    }
}
