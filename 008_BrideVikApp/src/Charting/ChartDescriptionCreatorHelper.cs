/*
 * Converts table data read through IChartDataAccess into chart series descriptions, and derives
 * axis ranges, tick positions and display strings for charts. CreateChartSeriesDataDescription is
 * the main path. It reads a data point, requires a sequence of string rows, and parses them either
 * as category points or as time-axis points depending on the chart type. It then builds a vertical
 * axis whose ticks come from GetBestNumericTickValues and the formatting helpers. Time values are
 * UTC DateTimes or seconds counted from m_RefDateTime, and date-time ticks are found in local time
 * and returned as UTC. The class keeps no mutable state; only constants and the readonly epoch are
 * shared.
 */
namespace BrideVik.App.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ApplicationServer.Interfaces;

    /// <summary>
    ///     Helper methods for creating chart descriptions.
    /// </summary>
    public static class ChartDescriptionCreatorHelper
    {
        /// <summary>
        /// U+2009 thin space, placed between the date part and the time part in
        /// GetLongFormattedDateTime.
        /// </summary>
        private const char m_SmallSpace = '\u2009';
        /// <summary>
        /// Lower bound on grid lines requested from GetBestGridLineValues for same-sign numeric
        /// ranges and for time-span axes.
        /// </summary>
        private const int MinimumPartNumbersInChartAxis = 2;
        /// <summary>
        /// Upper bound on numeric grid lines, and the count up to which GetBestDateTimeTicks
        /// returns its candidates unchanged.
        /// </summary>
        private const int MaximumPartNumbersInChartAxis = 4;
        /// <summary>
        /// Unix epoch in UTC, the shared zero point for GetDoubleFromDateTime and
        /// GetDateTimeFromDouble.
        /// </summary>
        private static readonly DateTime m_RefDateTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

        /// <summary>
        /// Gets the x double from date time.
        /// </summary>
        /// <param name="dateTime">The date time to be converted to a double value.</param>
        /// <returns>A double value that represents the date time.</returns>
        public static double GetDoubleFromDateTime(DateTime dateTime)
        {
            // DateTime subtraction ignores Kind, so a Local value is counted by its clock fields
            // as if it were UTC; one day after the epoch gives 86400.
            return (dateTime - m_RefDateTime).TotalSeconds;
        }

        /// <summary>
        /// Gets the first valid chart series index.
        /// </summary>
        /// <param name="chartPanelDescription">The chart panel description.</param>
        /// <returns>A integer value that represents the index of the chart series that can be displayed.</returns>
        public static int GetFirstValidChartSeriesIndex(ChartPanelDescription chartPanelDescription)
        {
            // Only vertical bar charts skip series that are hidden in the legend. Every other
            // chart type returns 0, as do a null series array and a bar chart whose series are all
            // hidden.
            if (chartPanelDescription.ChartType == ChartType.Vertical) // bar chart
            {
                if (chartPanelDescription.ChartSeries != null)
                {
                    for (int i = 0; i < chartPanelDescription.ChartSeries.Length; i++)
                    {
                        if (chartPanelDescription.ChartSeries[i].IsHiddenInLegend == false)
                        {
                            return i;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        ///     Gets the date time from double.
        /// </summary>
        /// <param name="doubleValue">The double value.</param>
        /// <returns>A <see cref="DateTime" /> value that was converted from a <see cref="double" /> value.</returns>
        public static DateTime GetDateTimeFromDouble(double doubleValue)
        {
            // Inverse of GetDoubleFromDateTime: 86400 gives one day after the epoch, with Kind
            // explicitly Utc.
            return DateTime.SpecifyKind(m_RefDateTime.AddSeconds(doubleValue), DateTimeKind.Utc);
        }

        /// <summary>
        /// Creates a SeriesData
        /// </summary>
        /// <param name="dataAccess">The data access implementation to get current values from.</param>
        /// <param name="chartType">The chart type of the chart this series will be added to.</param>
        /// <param name="chartSeriesDescription">The model data to convert.</param>
        /// <param name="chartCategoriesDescription">Optional categories if this series has to be added to a vertical bar chart.</param>
        /// <param name="zoomedTimeRange">The time range of the visible part of the time axis. Can be null.</param>
        /// <returns>
        /// The SeriesResultType contains the information about the quality for the resulting conversion.
        /// The ChartSeriesDataDescription object contains all data that this series needs.
        /// </returns>
        public static SeriesData<ChartSeriesDataDescription> CreateChartSeriesDataDescription(IChartDataAccess dataAccess, ChartType chartType, ChartSeriesDescription chartSeriesDescription, ChartCategoriesDescription chartCategoriesDescription, TimeAxisRange zoomedTimeRange = null)
        {
            // Both arguments are dereferenced below, so null fails immediately instead of being
            // reported as a SeriesResultType.
            if (dataAccess == null)
            {
                throw new ArgumentNullException("dataAccess");
            }

            if (chartSeriesDescription == null)
            {
                throw new ArgumentNullException("chartSeriesDescription");
            }

            // A series without a data point name cannot be read at all, so it reports
            // SeriesDataPointNotSet instead of trying the lookup.
            if (string.IsNullOrEmpty(chartSeriesDescription.SeriesDataPoint))
            {
                return new SeriesData<ChartSeriesDataDescription>(SeriesResultType.SeriesDataPointNotSet);
            }

            // The value must be a sequence of string rows. Anything else, including null, is
            // reported as NotConnected.
            object dataPointValue = dataAccess.GetDataPointValue(chartSeriesDescription.SeriesDataPoint);
            IEnumerable<string[]> tableRows = dataPointValue as IEnumerable<string[]>;
            if (tableRows == null)
            {
                return new SeriesData<ChartSeriesDataDescription>(SeriesResultType.NotConnected);
            }

            // Reuses the array when the value already is one, and otherwise materializes it once
            // so the row count, First() and the parsers all see the same rows.
            string[][] tableData = (tableRows as string[][]) ?? tableRows.ToArray();
            if (tableData.Length == 0)
            {
                return new SeriesData<ChartSeriesDataDescription>(SeriesResultType.NoDataAvailable);
            }

            // Null when no categories description is given. The category parser then takes each
            // row's category from the row itself.
            List<ChartLabelDescription> labels = CreateChartLabelDescriptions(dataAccess, chartCategoriesDescription);

            SeriesData<ChartPoint[]> data;
            // Horizontal, doughnut and pie charts are parsed as category points. Every other chart
            // type, including Vertical, goes through time-axis parsing.
            if (chartType == ChartType.Horizontal || chartType == ChartType.Doughnut || chartType == ChartType.Pie)
            {
                data = GetChartPointsForCategoriesChart(tableData, labels != null ? labels.ToArray() : null);
            }
            else
            {
                // The first row's first cell decides for the whole series: a numeric value selects
                // Cycles, anything else selects Time.
                TimeAxisDisplayMode timeDisplayMode = GetTimeDisplayMode(tableData.First());
                data = GetChartPointsForTimeAxisLineChart(tableData, timeDisplayMode, chartSeriesDescription.SeriesDataPointTimeZoneType, zoomedTimeRange);
            }

            // The category parser returns null for a row with fewer than two cells, and that case
            // ends up here as UnknownError.
            if (data == null)
            {
                return new SeriesData<ChartSeriesDataDescription>(SeriesResultType.UnknownError);
            }

            if (data.IsSucceeded == false)
            {
                return new SeriesData<ChartSeriesDataDescription>(data.SeriesResultType);
            }

            // The parse can succeed with no points, for example when every row lies outside
            // zoomedTimeRange.
            if (data.Data.Length == 0)
            {
                return new SeriesData<ChartSeriesDataDescription>(SeriesResultType.NoDataAvailable);
            }

            string seriesText = null;
            // Only bar charts use the series text, and they pass it on as the axis display name in
            // place of the configured one.
            if (chartType == ChartType.Vertical)
            {
                seriesText = dataAccess.GetText(chartSeriesDescription.TextDescription);
            }

            ChartNumericAxisDescription verticalAxisDescription = null;
            if (chartSeriesDescription.VerticalAxisDescription != null)
            {
                // With false, a configured minimum or maximum may widen the axis beyond the data
                // range; see CreateVerticalAxisDescription.
                const bool ignoreUserMinMax = false;
                verticalAxisDescription = CreateVerticalAxisDescription(dataAccess, chartSeriesDescription.VerticalAxisDescription, data.Data, seriesText, ignoreUserMinMax);
            }

            string color;
            string unitName;
            string numberFormat;
            // Constant mode takes color, unit and format from the configuration. Otherwise each
            // one is read from its own data point and becomes null when that value is not a
            // string.
            if (chartSeriesDescription.ConfigurationMode == ConfigurationMode.Constant)
            {
                color = chartSeriesDescription.Color;
                unitName = chartSeriesDescription.UnitName;
                numberFormat = chartSeriesDescription.NumberFormat;
            }
            else
            {
                color = dataAccess.GetDataPointValue(chartSeriesDescription.ColorDataPoint) as string;
                unitName = dataAccess.GetDataPointValue(chartSeriesDescription.UnitNameDataPoint) as string;
                numberFormat = dataAccess.GetDataPointValue(chartSeriesDescription.NumberFormatDataPoint) as string;
            }

            // The legend flag is the negation of IsHiddenInLegend. The series text is fetched
            // again here for every chart type, not only bar charts.
            return new SeriesData<ChartSeriesDataDescription>(new ChartSeriesDataDescription(verticalAxisDescription, data.Data, dataAccess.GetText(chartSeriesDescription.TextDescription), color, unitName, numberFormat, !chartSeriesDescription.IsHiddenInLegend));
        }

        /// <summary>
        /// Gets the ChartPoint[] from a string[][] multidimensional array.
        /// </summary>
        /// <param name="dataTable">The data table string data.</param>
        /// <param name="labels">The labels for a vertical bar chart. Null for time line charts.</param>
        /// <returns>A ChartPoints array with the converted data.</returns>
        public static SeriesData<ChartPoint[]> GetChartPointsForCategoriesChart(IEnumerable<string[]> dataTable, ChartLabelDescription[] labels)
        {
            // A null table is treated as empty data, not as an error.
            if (dataTable == null)
            {
                return new SeriesData<ChartPoint[]>(SeriesResultType.NoDataAvailable);
            }
            // True when no labels are supplied. In that case each row is read as category, value
            // and an optional color; otherwise the labels give the categories and each row holds
            // only the value in cell 0.
            bool predefinedChartLabels = labels == null || labels.Length == 0;
            int maximumRows;
            // With labels, rows beyond the label count are ignored. Without labels, Count()
            // enumerates the table once to take every row.
            if (!predefinedChartLabels)
            {
                maximumRows = labels.Length;
            }
            else
            {
                maximumRows = dataTable.Count();
            }

            List<ChartPoint> chartPoints = new List<ChartPoint>();
            int index = 0;
            foreach (string[] row in dataTable.Take(maximumRows))
            {
                try
                {
                    ChartLabelDescription label;
                    string rowValue;
                    if (predefinedChartLabels)
                    {
                        // Returning null rather than a SeriesData makes the caller report
                        // UnknownError for the whole series.
                        if (row.Length < 2)
                        {
                            return null; // a row has to have at least a category and a value
                        }
                        rowValue = row[1];
                        string color = null;

                        if (row.Length > 2)
                        {
                            color = row[2];
                        }
                        // The row position becomes the label index, which
                        // CreateChartLabelAxisDescription later maps to tick position index + 1.
                        label = new ChartLabelDescription(row[0], color, index);
                    }
                    else
                    {
                        if (index >= labels.Length)
                        {
                            return null;
                        }
                        label = labels[index];
                        rowValue = row[0];
                    }

                    // Invariant culture with NumberStyles.Any, so "1,234.5" parses as 1234.5. A
                    // null, empty or unparsable value throws and fails the whole series with
                    // DataTypeError.
                    double y = double.Parse(rowValue, NumberStyles.Any, CultureInfo.InvariantCulture);
                    ChartPoint chartPoint = new ChartPoint(label, y);
                    chartPoints.Add(chartPoint);
                }
                catch (Exception ex)
                {
                    // Any exception in a row, including an empty row indexed at cell 0, rejects
                    // the entire series rather than skipping the row.
                    return new SeriesData<ChartPoint[]>(SeriesResultType.DataTypeError);
                }

                // Advances only after a successful row; a failure returns before this point.
                index++;
            }

            return new SeriesData<ChartPoint[]>(chartPoints.ToArray());
        }

        /// <summary>
        /// Gets the ChartPoint[] from a string[][] multidimensional array.
        /// </summary>
        /// <param name="dataTable">The data table string data.</param>
        /// <param name="valueDisplayMode">The time axis display mode.</param>
        /// <param name="dataPointTimeZoneType">Information on what time zone the semantic data point provides.</param>
        /// <param name="zoomedTimeRange">The time range of the visible part of the time axis. Can be null.</param>
        /// <returns>A ChartPoints array with the converted data.</returns>
        public static SeriesData<ChartPoint[]> GetChartPointsForTimeAxisLineChart(IEnumerable<string[]> dataTable, TimeAxisDisplayMode valueDisplayMode, DataPointTimeZoneType dataPointTimeZoneType, TimeAxisRange zoomedTimeRange = null)
        {
            // Any() is checked here, and the loop below enumerates the table again.
            if (dataTable == null || dataTable.Any() == false)
            {
                return new SeriesData<ChartPoint[]>(SeriesResultType.NoDataAvailable);
            }

            List<ChartPoint> chartPoints = new List<ChartPoint>();
            ChartPoint chartPointPrevious = null;
            // Every display mode other than Time reads the x cell as a plain number, for example a
            // cycle count.
            bool timeShiftUsed = valueDisplayMode != TimeAxisDisplayMode.Time;
            foreach (string[] row in dataTable)
            {
                try
                {
                    string xValueString = row[0];
                    // Rows with fewer than two cells throw here and fail the series with
                    // DataTypeError.
                    double y = double.Parse(row[1], NumberStyles.Any, CultureInfo.InvariantCulture);

                    ChartPoint chartPoint;
                    if (timeShiftUsed)
                    {
                        double x = double.Parse(xValueString, NumberStyles.Any, CultureInfo.InvariantCulture);
                        chartPoint = new ChartPoint(x, y);
                        // Equal x values are allowed and only a decrease is rejected. The
                        // comparison is against the last kept point, so points dropped by the zoom
                        // filter are not checked against each other.
                        if (chartPointPrevious != null && chartPointPrevious.X > x)
                        {
                            return new SeriesData<ChartPoint[]>(SeriesResultType.DataTimeOrderError);
                        }
                    }
                    else
                    {
                        // Parsed with the invariant culture. For Utc the clock value is only
                        // relabelled; otherwise it is taken as local time and converted, so 10:00
                        // in a UTC+1 zone becomes 09:00 UTC.
                        DateTime timeStamp = DateTime.Parse(xValueString, CultureInfo.InvariantCulture);
                        if (dataPointTimeZoneType == DataPointTimeZoneType.Utc)
                        {
                            timeStamp = DateTime.SpecifyKind(timeStamp, DateTimeKind.Utc);
                        }
                        else
                        {
                            timeStamp = DateTime.SpecifyKind(timeStamp, DateTimeKind.Local);
                            timeStamp = timeStamp.ToUniversalTime();
                        }

                        chartPoint = new ChartPoint(timeStamp, y);
                        if (chartPointPrevious != null && chartPointPrevious.TimeStamp > timeStamp)
                        {
                            return new SeriesData<ChartPoint[]>(SeriesResultType.DataTimeOrderError);
                        }
                    }

                    // Without a zoom range every point is kept. With one, points outside its
                    // inclusive bounds are dropped and do not become the order reference.
                    if (zoomedTimeRange == null || IsWithinTimeRange(zoomedTimeRange, chartPoint) == true)
                    {
                        chartPoints.Add(chartPoint);
                        chartPointPrevious = chartPoint;
                    }
                }
                catch (Exception ex)
                {
                    return new SeriesData<ChartPoint[]>(SeriesResultType.DataTypeError);
                }
            }

            return new SeriesData<ChartPoint[]>(chartPoints.ToArray());
        }

        /// <summary>
        /// The range's own display mode picks the comparison: TimeStamp against the date bounds for
        /// Time, X against the numeric bounds otherwise. Both ends are inclusive.
        /// </summary>
        private static bool IsWithinTimeRange(TimeAxisRange zoomedTimeRange, ChartPoint chartPoint)
        {
            if (zoomedTimeRange.DisplayMode == TimeAxisDisplayMode.Time)
            {
                if (chartPoint.TimeStamp < zoomedTimeRange.StartDateTime)
                {
                    return false;
                }

                if (chartPoint.TimeStamp > zoomedTimeRange.EndDateTime)
                {
                    return false;
                }
            }
            else
            {
                if (chartPoint.X < zoomedTimeRange.StartValue)
                {
                    return false;
                }

                if (chartPoint.X > zoomedTimeRange.EndValue)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the default visible time range depending on the value provided by the data point or else based on the smallest and biggest available date values.
        /// </summary>
        /// <param name="minDateTimeValue">The minimum date time value of the data points.</param>
        /// <param name="maxDateTimeValue">The maximum date time value of the data points.</param>
        /// <param name="timeChartUnitType">Type of the time chart unit.</param>
        /// <param name="timeAxisDefaultInterval">Configured default time axis interval.</param>
        /// <returns>The time span</returns>
        public static TimeAxisRange GetTimeAxisRange(DateTime minDateTimeValue, DateTime maxDateTimeValue, TimeChartUnitType timeChartUnitType, double? timeAxisDefaultInterval)
        {
            try
            {
                // A configured interval anchors the range at the maximum and ignores the minimum;
                // for example, Hours with 6 and a maximum of 12:00 gives 06:00 to 12:00.
                if (timeAxisDefaultInterval.HasValue)
                {
                    switch (timeChartUnitType)
                    {
                        case TimeChartUnitType.Days:
                            return new TimeAxisRange(maxDateTimeValue.AddDays(-timeAxisDefaultInterval.Value), maxDateTimeValue);
                        case TimeChartUnitType.Hours:
                            return new TimeAxisRange(maxDateTimeValue.AddHours(-timeAxisDefaultInterval.Value), maxDateTimeValue);
                        case TimeChartUnitType.Minutes:
                            return new TimeAxisRange(maxDateTimeValue.AddMinutes(-timeAxisDefaultInterval.Value), maxDateTimeValue);
                        case TimeChartUnitType.Seconds:
                            return new TimeAxisRange(maxDateTimeValue.AddSeconds(-timeAxisDefaultInterval.Value), maxDateTimeValue);
                        default:
                            // Thrown for unknown units and caught below, so the caller gets the
                            // plain min and max range instead.
                            throw new NotSupportedException();
                    }
                }

                // Without an interval the range spans the data. Arguments given in reverse order
                // are swapped, and equal values give a zero-length range.
                if (maxDateTimeValue > minDateTimeValue)
                {
                    return new TimeAxisRange(minDateTimeValue, maxDateTimeValue);
                }

                return new TimeAxisRange(maxDateTimeValue, minDateTimeValue);
            }
            catch (Exception)
            {
                // Also covers AddDays and similar calls that throw ArgumentOutOfRangeException
                // when the interval reaches past DateTime.MinValue.
                return new TimeAxisRange(minDateTimeValue, maxDateTimeValue); // in case an exception is thrown use the given min and max values      
            }
        }

        /// <summary>
        /// Gets the best tick values for the time axis based on the given min and max values.
        /// </summary>
        /// <param name="timeAxisRange">The time range between min and max time value.</param>
        /// <returns>An enumeration representing the best tick positions for a time axis.</returns>
        public static IEnumerable<DateTime> GetBestDateTimeTickValues(TimeAxisRange timeAxisRange)
        {
            // Ticks are searched in local time so they fall on local full hours, midnights and
            // month starts. The chosen values are converted back to UTC on return.
            TimeAxisRange localTimeAxisRange = new TimeAxisRange(timeAxisRange.StartDateTime.ToLocalTime(), timeAxisRange.EndDateTime.ToLocalTime());
            IEnumerable<DateTime> result;
            switch (GetBestUnitType(localTimeAxisRange))
            {
                case TimeChartUnitType.Days:
                    result = GetBestDateTimeTickValuesForDays(localTimeAxisRange);
                    break;
                case TimeChartUnitType.Hours:
                    result = GetBestDateTimeTickValuesForHours(localTimeAxisRange);
                    break;
                case TimeChartUnitType.Minutes:
                    result = GetBestDateTimeTickValuesForMinutes(localTimeAxisRange);
                    break;
                case TimeChartUnitType.Seconds:
                    result = GetBestDateTimeTickValuesForSeconds(localTimeAxisRange);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // ToList evaluates the conversion once, so callers can enumerate the result
            // repeatedly.
            return result.Select((a) => a.ToUniversalTime()).ToList();
        }

        /// <summary>
        /// Gets the best tick values for the time axis based on the given min and max values.
        /// </summary>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <param name="numberFormat">The number format of this chart.</param>
        /// <returns>An enumeration representing the best tick positions for a time axis.</returns>
        public static IEnumerable<double> GetBestNumericTimeTickValues(double min, double max, string numberFormat)
        {
            // Only time-span number formats get unit-aware ticks; any other format falls back to
            // plain numeric ticks.
            if (!NumberFormat.IsTimeSpanFormat(numberFormat))
            {
                return GetBestNumericTickValues(min, max);
            }

            // A zero-width range yields a single tick at that value.
            if (min == max)
            {
                return new List<double> { min };
            }

            // Values are seconds, and one second is 10,000,000 TimeSpan ticks of 100 ns each.
            TimeSpan tsMin = new TimeSpan(Convert.ToInt64(min * 10000000));
            TimeSpan tsMax = new TimeSpan(Convert.ToInt64(max * 10000000));

            TimeSpan ts = tsMax - tsMin;
            if (ts.TotalDays > 4)
            {
                var result = GetBestGridLineValues(tsMin.TotalDays, tsMax.TotalDays, MinimumPartNumbersInChartAxis, 3);
                return EnsureMinMax(min, max, result.Select(a => a * 3600 * 24));
            }

            ts = tsMax - tsMin;
            if (ts.TotalHours > 4)
            {
                var result = GetBestGridLineValues(tsMin.TotalHours, tsMax.TotalHours, MinimumPartNumbersInChartAxis, 3);
                return EnsureMinMax(min, max, result.Select(a => a * 3600));
            }

            ts = tsMax - tsMin;
            if (ts.TotalMinutes > 4)
            {
                var result = GetBestGridLineValues(tsMin.TotalMinutes, tsMax.TotalMinutes, MinimumPartNumbersInChartAxis, 3);
                return EnsureMinMax(min, max, result.Select(a => a * 60));
            }

            // Spans of at most 4 minutes are gridded directly in seconds.
            var secondResult = GetBestGridLineValues(tsMin.TotalSeconds, tsMax.TotalSeconds, MinimumPartNumbersInChartAxis, 3);
            return EnsureMinMax(min, max, secondResult.Select(a => a));
        }

        /// <summary>
        /// Drops values outside [min, max]. It iterates the source sequence while removing from a
        /// copy, so the loop is not disturbed by the removals.
        /// </summary>
        private static IEnumerable<double> EnsureMinMax(double min, double max, IEnumerable<double> values)
        {
            List<double> result = new List<double>(values);
            foreach (var value in values)
            {
                if (value < min)
                {
                    result.Remove(value);
                }

                if (value > max)
                {
                    result.Remove(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the formatted date time.
        /// </summary>
        /// <param name="timeChartUnitType">Type of the time chart unit.</param>
        /// <param name="cultureInfo">The culture information for correct date time access.</param>
        /// <param name="dateTimeValueUtc">The UTC date time value.</param>
        /// <param name="timeSpan">The visible timespan.</param>
        /// <returns>A string that represents a formatted date and time for display.</returns>
        public static string GetFormattedDateTime(TimeChartUnitType timeChartUnitType, CultureInfo cultureInfo, DateTime dateTimeValueUtc, TimeSpan timeSpan)
        {
            // The input is expected in UTC and is shown in local time.
            DateTime localDateTimeValue = dateTimeValueUtc.ToLocalTime();
            switch (timeChartUnitType)
            {
                case TimeChartUnitType.Days:
                    // At local midnight the date is shown: month and day when the visible span is
                    // at most 365 days, otherwise the full short date of CurrentCulture rather
                    // than the passed culture.
                    if (localDateTimeValue.TimeOfDay.Ticks == 0)
                    {
                        if (timeSpan.TotalDays <= 365)
                        {
                            return localDateTimeValue.ToString(FindMonthDayOnly(cultureInfo));
                        }

                        return localDateTimeValue.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    }

                    // Ticks that are not at midnight show only the time, with seconds added only
                    // when they are nonzero.
                    if (localDateTimeValue.Second == 0)
                    {
                        return localDateTimeValue.ToString("HH:mm");
                    }

                    return localDateTimeValue.ToString("HH:mm:ss");
                case TimeChartUnitType.Minutes:
                case TimeChartUnitType.Hours:
                    if (localDateTimeValue.Second == 0)
                    {
                        return localDateTimeValue.ToString("HH:mm");
                    }

                    return localDateTimeValue.ToString("HH:mm:ss");
                case TimeChartUnitType.Seconds:
                    // Second-level ticks always carry seconds, even when they are zero.
                    return localDateTimeValue.ToString("HH:mm:ss");
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the long formatted date time.
        /// </summary>
        /// <param name="cultureInfo">The culture information for correct date time access.</param>
        /// <param name="dateTimeValueUtc">The UTC date time value.</param>
        /// <param name="visualizedTimeSpan">The visualized time span.</param>
        /// <returns>A string that represents a long formatted date and time for display.</returns>
        public static string GetLongFormattedDateTime(CultureInfo cultureInfo, DateTime dateTimeValueUtc, TimeSpan? visualizedTimeSpan)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            if (visualizedTimeSpan.HasValue)
            {
                // Spans over a year show the full short date with minutes; all other cases,
                // including a null span, show month and day with seconds.
                if (visualizedTimeSpan.Value.TotalDays > 365)
                {
                    DateTime localDateTimeValue1 = dateTimeValueUtc.ToLocalTime();
                    return (localDateTimeValue1.ToString(cultureInfo.DateTimeFormat.ShortDatePattern) + m_SmallSpace) + localDateTimeValue1.ToString("HH:mm");
                }
            }

            DateTime localDateTimeValue2 = dateTimeValueUtc.ToLocalTime();
            return (localDateTimeValue2.ToString(FindMonthDayOnly(cultureInfo)) + m_SmallSpace) + localDateTimeValue2.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Gets the formatted numerical value.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information for correct number access.</param>
        /// <returns>A string that represents the formatted double value for display.</returns>
        public static string GetFormattedNumericalValue(double value, string numberFormat, CultureInfo cultureInfo)
        {
            string result;
            // The configured format is applied through NumberFormat and Conversion. Any exception
            // from either falls back to the value's plain culture-specific ToString.
            if (!string.IsNullOrEmpty(numberFormat))
            {
                try
                {
                    NumberFormat hmiNumberFormat = new NumberFormat(numberFormat);
                    result = Conversion.GetFormattedNumericValue(value, hmiNumberFormat, true, false, cultureInfo);
                }
                catch (Exception ex)
                {
                    result = value.ToString(cultureInfo);
                }
            }
            else
            {
                result = value.ToString(cultureInfo);
            }

            return result;
        }

        /// <summary>
        /// Gets the formatted numerical value.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information for correct number access.</param>
        /// <returns>A string that represents the formatted double value for display.</returns>
        public static string GetFormattedNumericalTimeValue(double value, string numberFormat, CultureInfo cultureInfo)
        {
            // For time-span formats the value is taken as seconds.
            if (NumberFormat.IsTimeSpanFormat(numberFormat))
            {
                TimeSpan ts = new TimeSpan(Convert.ToInt64(value * 10000000));
                // A day part is added only above one full day; for example, 90061 s is about 1.04
                // days and formats as "1.01:01:01".
                if (ts.TotalDays > 1)
                {
                    return ts.ToString(@"d\.hh\:mm\:ss", cultureInfo);
                }

                return ts.ToString(@"hh\:mm\:ss", cultureInfo);
            }
            else
            {
                return GetFormattedNumericalValue(value, numberFormat, cultureInfo);
            }
        }

        /// <summary>
        /// Gets the x double from string.
        /// </summary>
        /// <param name="value">The date string value.</param>
        /// <returns>A double value.</returns>
        public static double? GetDoubleFromInvariantString(string value)
        {
            // Null, empty and unparsable strings all give null, which
            // CreateVerticalAxisDescription reads as "no user limit".
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            double valueDouble;
            if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out valueDouble))
            {
                return null;
            }

            return valueDouble;
        }

        /// <summary>
        /// Gets the best tick values for a numeric chart.
        /// </summary>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns>A enumeration that contains the calculated double values.</returns>
        public static List<double> GetBestNumericTickValues(double minValue, double maxValue)
        {
            // A zero-width range gives one tick at that value.
            if (minValue == maxValue)
            {
                return new List<double> { minValue };
            }
            else if (minValue * maxValue > 0 || minValue == 0 || maxValue == 0)
            {
                return GetBestGridLineValues(minValue, maxValue, MinimumPartNumbersInChartAxis, MaximumPartNumbersInChartAxis);
            }

            // For a range that crosses zero, the share of each side decides which side is gridded
            // first. In the code, zero holds the larger share, nonZero the end on that side and
            // nonMinMax the opposite end.
            double percentNegative = (-minValue) / ((-minValue) + maxValue);
            double percentPositive = 1 - percentNegative;
            var result = new List<double>();

            double nonZero;
            double zero;
            double nonMinMax;

            if (percentNegative > percentPositive)
            {
                nonZero = minValue;
                zero = percentNegative;
                nonMinMax = maxValue;
            }
            else
            {
                nonZero = maxValue;
                zero = percentPositive;
                nonMinMax = minValue;
            }

            // A side holding more than 75% gets 2 to 4 lines, otherwise 1 to 2. For -20 to 80, the
            // positive share is 0.8, which gives 20, 40, 60 and 80.
            if (zero > 0.75)
            {
                result.AddRange(GetBestGridLineValues(nonZero, 2, 4));
            }
            else
            {
                result.AddRange(GetBestGridLineValues(nonZero, 1, 2));
            }

            // Zero is added, then the first interval's magnitude is stepped toward the smaller
            // side while it stays within that end. The -20 to 80 example adds 0 and -20, so the
            // list is not sorted.
            if (result.Count > 0 && nonMinMax != 0)
            {
                result.Add(0);
                var intervalValue = Math.Abs(result[0]);
                var currentValue = intervalValue * Math.Sign(nonMinMax);
                while (Math.Abs(currentValue) <= Math.Abs(nonMinMax))
                {
                    result.Add(currentValue);
                    currentValue += intervalValue * Math.Sign(nonMinMax);
                }
            }

            return result;
        }

        /// <summary>
        /// Lines are multiples of the chosen interval, starting at the first multiple at or above
        /// minValue. They stop before maxValue or at maxGridLineCount; for 3 to 17 the interval is
        /// 5, giving 5, 10 and 15.
        /// </summary>
        private static List<double> GetBestGridLineValues(double minValue, double maxValue, int minGridLineCount, int maxGridLineCount)
        {
            var interval = GetBestGridLineValues(maxValue - minValue, minGridLineCount, maxGridLineCount).First();
            var firstLineValue = Math.Ceiling(minValue / interval) * interval;
            var result = new List<double>();
            while (firstLineValue < maxValue && result.Count < maxGridLineCount)
            {
                result.Add(firstLineValue);
                firstLineValue += interval;
            }

            return result;
        }

        /// <summary>
        /// Returns the multiples of a chosen step from the step itself up to |maxValue|, negated
        /// when maxValue is negative. The caller uses the first element as its interval.
        /// </summary>
        private static IEnumerable<double> GetBestGridLineValues(double maxValue, int minGridLineCount, int maxGridLineCount)
        {
            double[] possibleValues = { 1.0, 2.0, 5.0, 2.5 };
            bool negative = false;
            if (maxValue < 0)
            {
                maxValue *= -1;
                negative = true;
            }

            // 1. Determine the greatest possible number less than or equal to maxValue containing only significant digits
            var exponent = (int)maxValue;
            // The digit count of the integer part, minus one, sets the power of ten; 80 gives
            // base10 = 10, and values below 1 give base10 = 1.
            int maxDigits = exponent.ToString(CultureInfo.InvariantCulture).Length - 1;
            double base10 = Math.Pow(10, maxDigits);

            // 2. Determine the greatest divisor of the number such that the quotient is an integer between 3 and 10, inclusive
            double division = 0;
            double gridLineCount = 0;

            // Multipliers are tried in the order 1, 2, 5, 2.5, and the first whose line count
            // falls within minGridLineCount..maxGridLineCount wins. Those two parameters set the
            // bounds, not fixed values.
            foreach (var possibleValue in possibleValues)
            {
                division = base10 * possibleValue;
                // A step larger than the value is scaled down by ten. For 80 with at most 4 lines,
                // step 10 gives 8 lines and fails, and step 20 gives 4 lines and is taken.
                if (maxValue < division)
                {
                    division /= 10;
                }

                gridLineCount = (int)Math.Floor(maxValue / division);
                if (gridLineCount <= maxGridLineCount && gridLineCount >= minGridLineCount)
                {
                    break;
                }
            }

            // When no multiplier fits, the value is cut into thirds.
            if (gridLineCount > maxGridLineCount || gridLineCount < minGridLineCount)
            {
                division = maxValue / 3d;
            }

            // 3. Using that divisor as an increment, count up to the maximum value to derive at least 3 but no more than 10 step values
            List<double> result = new List<double>();
            double currentValue = division;
            // Inclusive of maxValue, so for 80 with step 20 the result is 20, 40, 60 and 80.
            while (currentValue <= maxValue)
            {
                result.Add(negative ? -currentValue : currentValue);
                currentValue += division;
            }

            return result;
        }

        private static string FindMonthDayOnly(CultureInfo ci)
        {
            // This is a workaround to the fact that only general and month-day date formatting 
            // can be obtained without new format strings, and especially not with locale awareness
            string t = ci.DateTimeFormat.ShortDatePattern;
            // Trims characters from the front until the pattern starts with d or M; "yyyy-MM-dd"
            // becomes "MM-dd".
            while (t[0] != 'd' && t[0] != 'M')
            {
                t = t.Substring(1);
                if (t.Length == 0)
                {
                    return ci.DateTimeFormat.ShortDatePattern; // failed to find month day only, returning general date format
                }
            }

            // Trims characters from the end until the pattern ends with d or M; "M/d/yyyy" becomes
            // "M/d".
            while (t[t.Length - 1] != 'd' && t[t.Length - 1] != 'M')
            {
                t = t.Substring(0, t.Length - 1);
                if (t.Length == 0)
                {
                    return ci.DateTimeFormat.ShortDatePattern; // failed to find month day only, returning general date format
                }
            }

            return t;
        }

        /// <summary>
        ///     Trim the date to the specified precision
        /// </summary>
        /// <param name="date">The date to trim</param>
        /// <param name="precision">The precision to trim to</param>
        /// <returns>The trimmed date</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        private static DateTime TrimDateTime(DateTime date, DateTimePrecision precision)
        {
            // Zeroes every component below the chosen precision, including sub-second ticks, and
            // keeps the original Kind.
            switch (precision)
            {
                case DateTimePrecision.Day:
                    return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, date.Kind);
                case DateTimePrecision.Hour:
                    return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0, date.Kind);
                case DateTimePrecision.Minute:
                    return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Kind);
                case DateTimePrecision.Second:
                    return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);
                default:
                    throw new NotSupportedException();
            }
        }

        private static IEnumerable<DateTime> GetBestDateTimeTickValuesForHours(TimeAxisRange timeAxisRange)
        {
            // get all possible datetimes
            List<DateTime> possibleTicks = new List<DateTime>();
            // Adding an hour before truncating puts the first tick at the next full hour after the
            // start's hour; 10:20 gives 11:00, and so does 10:00.
            DateTime start = timeAxisRange.StartDateTime.AddHours(1); // ticks shall not be shown at extents, therefore start 1 tick later
            start = TrimDateTime(start, DateTimePrecision.Hour);
            // The end is exclusive, so no tick falls on the range end itself.
            for (var i = start; i < timeAxisRange.EndDateTime; i = i.AddHours(1))
            {
                possibleTicks.Add(i);
            }

            // filter datetimes to the best ones
            return GetBestDateTimeTicks(possibleTicks);
        }

        private static IEnumerable<DateTime> GetBestDateTimeTickValuesForMinutes(TimeAxisRange timeAxisRange)
        {
            // get all possible datetimes
            List<DateTime> possibleTicks = new List<DateTime>();
            var timeSpan = timeAxisRange.EndDateTime - timeAxisRange.StartDateTime;

            var start = timeAxisRange.StartDateTime.AddMinutes(1);
            int stepMinutes;
            // Longer spans use 10-minute steps. The start is moved one minute on and then up to
            // the next multiple of ten, so 10:07:30 becomes 10:08:30 and then 10:10 after
            // trimming.
            if (timeSpan.TotalMinutes > 15)
            {
                int toAdd = Convert.ToInt32((Math.Ceiling((double)start.Minute / 10) * 10) - start.Minute);
                start = start.AddMinutes(toAdd);
                stepMinutes = 10;
            }
            else
            {
                stepMinutes = 1;
            }

            start = TrimDateTime(start, DateTimePrecision.Minute);

            for (var i = start; i < timeAxisRange.EndDateTime; i = i.AddMinutes(stepMinutes))
            {
                possibleTicks.Add(i);
            }

            // filter datetimes to the best ones
            return GetBestDateTimeTicks(possibleTicks);
        }

        private static IEnumerable<DateTime> GetBestDateTimeTickValuesForSeconds(TimeAxisRange timeAxisRange)
        {
            // get all possible datetimes
            List<DateTime> possibleTicks = new List<DateTime>();
            var timeSpan = timeAxisRange.EndDateTime - timeAxisRange.StartDateTime;
            DateTime start;
            int stepSeconds;
            // Longer spans use 10-second steps starting at the next multiple of ten, with no extra
            // second added first, so 10:00:07 gives 10:00:10. Shorter spans step by one second
            // from one second after the start.
            if (timeSpan.TotalSeconds > 15)
            {
                int toAdd = Convert.ToInt32((Math.Ceiling((double)timeAxisRange.StartDateTime.Second / 10) * 10) - timeAxisRange.StartDateTime.Second);
                start = timeAxisRange.StartDateTime.AddSeconds(toAdd);
                stepSeconds = 10;
            }
            else
            {
                start = timeAxisRange.StartDateTime.AddSeconds(1);
                stepSeconds = 1;
            }

            start = TrimDateTime(start, DateTimePrecision.Second);

            for (var i = start; i < timeAxisRange.EndDateTime; i = i.AddSeconds(stepSeconds))
            {
                possibleTicks.Add(i);
            }

            // filter datetimes to the best ones
            return GetBestDateTimeTicks(possibleTicks);
        }

        public static TimeChartUnitType GetBestUnitType(TimeAxisRange timeAxisRange)
        {
            // Thresholds are strict, so a span of exactly 24 hours is Hours, not Days.
            if (timeAxisRange.DisplayMode == TimeAxisDisplayMode.Time)
            {
                var timeSpan = timeAxisRange.EndDateTime - timeAxisRange.StartDateTime;
                if (timeSpan.TotalDays > 1)
                {
                    return TimeChartUnitType.Days;
                }
                else if (timeSpan.TotalHours > 1)
                {
                    return TimeChartUnitType.Hours;
                }
                else if (timeSpan.TotalMinutes > 1)
                {
                    return TimeChartUnitType.Minutes;
                }
                else
                {
                    return TimeChartUnitType.Seconds;
                } 
            }
            else
            {
                // Numeric axes such as cycles are always treated as Seconds.
                return TimeChartUnitType.Seconds;
            }
        }

        private static IEnumerable<DateTime> GetBestDateTimeTickValuesForDays(TimeAxisRange timeAxisRange)
        {
            var kind = timeAxisRange.StartDateTime.Kind;

            // get all possible datetimes
            List<DateTime> possibleTicks = new List<DateTime>();
            var timeSpan = timeAxisRange.EndDateTime - timeAxisRange.StartDateTime;
            // Spans over 150 days get monthly ticks on the first day of each month after the start
            // month; shorter spans get ticks at each midnight after the start day.
            if (timeSpan.TotalDays > 150)
            {
                var start = timeAxisRange.StartDateTime.AddMonths(1); // ticks shall not be shown at extents, therefore start 1 tick later
                // The new DateTime has an Unspecified Kind, so the start's original Kind is
                // reapplied next.
                start = new DateTime(start.Year, start.Month, 1);
                start = DateTime.SpecifyKind(start, kind);
                for (var i = start; i < timeAxisRange.EndDateTime; i = i.AddMonths(1))
                {
                    possibleTicks.Add(i);
                }
            }
            else
            {
                var start = timeAxisRange.StartDateTime.AddDays(1); // ticks shall not be shown at extents, therefore start 1 tick later
                start = new DateTime(start.Year, start.Month, start.Day);
                start = DateTime.SpecifyKind(start, kind);
                for (var i = start; i < timeAxisRange.EndDateTime; i = i.AddDays(1))
                {
                    possibleTicks.Add(i);
                }
            }

            // A range too short for any day or month boundary falls back to its two ends as ticks.
            if (possibleTicks.Count == 0)
            {
                possibleTicks.Add(timeAxisRange.StartDateTime);
                possibleTicks.Add(timeAxisRange.EndDateTime);
            }

            // filter datetimes to the best ones
            return GetBestDateTimeTicks(possibleTicks);
        }

        private static IEnumerable<DateTime> GetBestDateTimeTicks(List<DateTime> possibleTicks)
        {
            // Up to four candidates are returned as they are.
            if (possibleTicks.Count <= MaximumPartNumbersInChartAxis)
            {
                return possibleTicks;
            }

            List<DateTime> result = new List<DateTime>();
            // With more candidates, a stride of half the count is taken from the last candidate
            // backwards. Seven candidates give indices 6, 3 and 0, and ten give 9 and 4, so the
            // result holds three ticks for an odd count and two for an even one.
            int x = possibleTicks.Count / 2;
            int j = possibleTicks.Count - 1;
            while (j >= 0)
            {
                result.Add(possibleTicks[j]);
                j -= x;
            }

            // Restores ascending order after the backward walk.
            result.Reverse();
            return result;
        }

        private static TimeAxisDisplayMode GetTimeDisplayMode(string[] row)
        {
            // A missing or empty row defaults to numeric cycles.
            if (row == null || row.Length == 0)
            {
                return TimeAxisDisplayMode.Cycles;
            }

            // determine what x value type is provided. Has to be also determined for the first row, because the first row can be an empty string
            double doubleValue;
            // NumberStyles.Any accepts strings such as "12.5" or "1,000", so they select Cycles;
            // text that does not parse as a number, such as a date, selects Time.
            if (double.TryParse(row[0], NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
            {
                return TimeAxisDisplayMode.Cycles;
            }

            return TimeAxisDisplayMode.Time;
        }

        private static ChartNumericAxisDescription CreateVerticalAxisDescription(IChartDataAccess dataAccess, NumericAxisDescription verticalAxisDescription, ChartPoint[] chartPoints, string alternativeDisplayName, bool ignoreUserMinMax)
        {
            // Both a null array and an empty one give no axis; an empty array leaves GetMinMaxY's
            // results null.
            if (chartPoints == null)
            {
                return null;
            }

            double? minDataY;
            double? maxDataY;
            GetMinMaxY(chartPoints, out minDataY, out maxDataY);
            if (minDataY == null || maxDataY == null)
            {
                return null;
            }

            return CreateVerticalAxisDescription(dataAccess, verticalAxisDescription, alternativeDisplayName, minDataY.Value, maxDataY.Value, ignoreUserMinMax, verticalAxisDescription.EnforceUserMinMax, verticalAxisDescription.HideDisplayNameInAxisLabel);
        }

        public static ChartNumericAxisDescription CreateVerticalAxisDescription(IChartDataAccess dataAccess, NumericAxisDescription verticalAxisDescription, string alternativeDisplayName, double minDataY, double maxDataY, bool ignoreUserMinMax, bool enforceUserMinMax, bool hideDisplayNameInAxisLabel)
        {
            if (dataAccess == null)
            {
                throw new ArgumentNullException("dataAccess");
            }

            if (verticalAxisDescription == null)
            {
                throw new ArgumentNullException("verticalAxisDescription");
            }

            double min = minDataY;
            double max = maxDataY;
            double? userMin, userMax;
            string unitName, numberFormat;
            string displayName = null;
            // Constant mode reads the limits, unit and format from the configuration. Otherwise
            // they are read from data points, and any value that is not a string becomes null.
            if (verticalAxisDescription.ConfigurationMode == ConfigurationMode.Constant)
            {
                userMin = verticalAxisDescription.MinValue;
                userMax = verticalAxisDescription.MaxValue;
                unitName = verticalAxisDescription.UnitName;
                numberFormat = verticalAxisDescription.NumberFormat;

                if (alternativeDisplayName == null)
                {
                    displayName = dataAccess.GetText(verticalAxisDescription.DisplayNameId);
                }
            }
            else
            {
                userMin = GetDoubleFromInvariantString(dataAccess.GetDataPointValue(verticalAxisDescription.MinValueDataPoint) as string);
                userMax = GetDoubleFromInvariantString(dataAccess.GetDataPointValue(verticalAxisDescription.MaxValueDataPoint) as string);
                unitName = dataAccess.GetDataPointValue(verticalAxisDescription.UnitNameDataPoint) as string;
                numberFormat = dataAccess.GetDataPointValue(verticalAxisDescription.NumberFormatDataPoint) as string;

                if (alternativeDisplayName == null)
                {
                    displayName = dataAccess.GetDataPointValue(verticalAxisDescription.DisplayNameDataPoint) as string;
                }
            }

            AxisTickDescription[] ticks;

            // A configured minimum that is not below the maximum discards both limits. The check
            // only applies when both limits are present.
            if (userMin >= userMax && userMin != null && userMax != null)
            {
                userMin = null;
                userMax = null;
            }

            if (alternativeDisplayName != null)
            {
                displayName = alternativeDisplayName;
            }

            // User limits only widen the data range unless enforceUserMinMax is set. With data 10
            // to 50 and user limits 0 to 40, the axis spans 0 to 50, or 0 to 40 when enforced.
            if (!ignoreUserMinMax)
            {
                if (userMin != null && (userMin.Value < min || enforceUserMinMax == true))
                {
                    min = userMin.Value;
                }

                if (userMax != null && (userMax.Value > max || enforceUserMinMax == true))
                {
                    max = userMax.Value;
                }
            }

            // Applied after the user limits, so a collapsed range is widened before ticks are
            // computed.
            EnsureMinMaxDifferent(ref min, ref max);
            ticks = CreateChartNumericAxisTickDescriptions(min, max, numberFormat, CultureInfo.CurrentCulture);

            return new ChartNumericAxisDescription(
                min,
                max,
                ticks,
                displayName,
                unitName,
                numberFormat,
                hideDisplayNameInAxisLabel);
        }

        public static void EnsureMinMaxDifferent(ref double min, ref double max)
        {
            // Zero-width at zero cannot be widened by a percentage, so max is set to 1.
            if (min == 0 && max == 0)
            {
                max = 1;
                return; // can't do anything with 0,0 - return with 0,1
            }

            // A span smaller than 5% of the midpoint's magnitude is widened to ±5% around it; 100
            // to 100 becomes 95 to 105, and -100 to -100 becomes -105 to -95.
            var half = (max + min) / 2;
            var difference = Math.Abs(half * 0.05); // 5% from half value

            if (max - min < difference)
            {
                min = half - difference;
                max = half + difference;
            }
        }

        public static void GetMinMaxY(ChartPoint[] chartPoints, out double? min, out double? max)
        {
            // An empty array leaves both results null; otherwise they hold the smallest and
            // largest Y.
            min = null;
            max = null;
            foreach (ChartPoint chartPoint in chartPoints)
            {
                if (min == null)
                {
                    min = chartPoint.Y;
                }
                else if (min > chartPoint.Y)
                {
                    min = chartPoint.Y;
                }

                if (max == null)
                {
                    max = chartPoint.Y;
                }
                else if (max < chartPoint.Y)
                {
                    max = chartPoint.Y;
                }
            }
        }

        public static AxisTickDescription[] CreateChartNumericAxisTickDescriptions(double min, double max, string numberFormat, CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            // Shrinks the range by 10% at each end so ticks stay off the edges. For 0 to 100 the
            // range becomes 10 to 90, which gives ticks at 20, 40, 60 and 80.
            double growthPercent = (max - min) * 0.1;
            max = max - growthPercent;
            min = min + growthPercent;

            var values = GetBestNumericTickValues(min, max);

            var result = new List<AxisTickDescription>();
            foreach (double value in values)
            {
                var numericStringvalue = GetFormattedNumericalValue(value, numberFormat, cultureInfo);
                // Zero is always labelled "0", whatever the number format would produce.
                if (value == 0)
                {
                    numericStringvalue = "0";
                }

                var tick = new AxisTickDescription(value, numericStringvalue);
                result.Add(tick);
            }

            return result.ToArray();
        }

        public static HorizontalAxisDescription CreateChartLabelAxisDescription(ChartLabelDescription[] labels)
        {
            if (labels == null)
            {
                return null;
            }

            // Categories sit at positions 1..n with the axis running from 0.5 to n + 0.5, so each
            // label is centered in a unit-wide slot; three labels give ticks 1, 2 and 3 on 0.5 to
            // 3.5.
            AxisTickDescription[] ticks = labels.Select(a => new AxisTickDescription(a.Index + 1, a.DisplayText)).ToArray();
            return new HorizontalAxisDescription(0.5, labels.Length + 0.5, ticks);
        }

        public static List<ChartLabelDescription> CreateChartLabelDescriptions(IChartDataAccess dataAccess, ChartCategoriesDescription chartCategoriesDescription)
        {
            if (dataAccess == null)
            {
                throw new ArgumentNullException("dataAccess");
            }

            if (chartCategoriesDescription == null)
            {
                // Null means no categories; a non-constant mode or a null category list gives an
                // empty list instead. GetChartPointsForCategoriesChart treats both the same way,
                // reading categories from the rows.
                return null;
            }

            List<ChartLabelDescription> labels = new List<ChartLabelDescription>();
            int index = 0;
            if (chartCategoriesDescription.ConfigurationMode == ConfigurationMode.Constant && chartCategoriesDescription.Categories != null)
            {
                foreach (ChartCategoryDescription configurationChartCategory in chartCategoriesDescription.Categories)
                {
                    // The list position becomes the label index, which
                    // GetChartPointsForCategoriesChart uses to pair the n-th row with the n-th
                    // category.
                    var displayText = dataAccess.GetText(configurationChartCategory.DisplayNameId);
                    var chartLabelDescription = new ChartLabelDescription(displayText, configurationChartCategory.Color, index);
                    labels.Add(chartLabelDescription);
                    index++;
                }
            }

            return labels;
        }

        /// <summary>
        /// Precision levels for TrimDateTime, from whole days down to whole seconds.
        /// </summary>
        private enum DateTimePrecision
        {
            Day,
            Hour,
            Minute,
            Second
        }
    }
}
