/*
 * Checks the two chart description creators and the drawable charts built from their results. A
 * dictionary-backed data access hands out data point values and texts by name, and a fixed-size
 * text measure keeps layout independent of fonts. Each test builds a panel description and creates
 * the chart description from it. For non-empty data it then initializes the drawable chart on a
 * 600 by 400 area and counts the drawn objects. Empty data must give no description and a
 * NoDataAvailable result for each series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.App.Charting;
using BrideVik.ApplicationServer.Interfaces;
using Xunit;

namespace BrideVik.Tests.App
{
    /// <summary>
    /// Chart descriptions as the chart panels build them: panel configuration plus data table
    /// values, then the drawable chart with its legend.
    /// </summary>
    public class ChartDescriptionTests
    {
        private class ChartDataAccess : IChartDataAccess
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

            /// <summary>
            /// Unknown or null names and ids give null rather than throwing.
            /// </summary>
            public object GetDataPointValue(string dataPointName) =>
                dataPointName != null && Values.TryGetValue(dataPointName, out object v) ? v : null;

            public string GetText(TextDescription textDescription) => GetText(textDescription?.TextId);

            public string GetText(string textId) => textId != null && Texts.TryGetValue(textId, out string t) ? t : null;

            public bool IsVisible(VisibilityDescription visibilityDescription) => true;
        }

        private class RendererInfo : IRendererInfo
        {
            /// <summary>
            /// Every character counts as 7 units wide and a line as 14 high, so measured sizes are
            /// predictable; e.g. "Pressure" measures 56 by 14.
            /// </summary>
            public TextExtentInfo GetTextExtent(string text, bool isBold) =>
                new TextExtentInfo(new DrawableSize(7 * (text ?? "").Length, 14), 11);

            /// <summary>
            /// Renderer units and layout units are the same here, so sizes pass through unchanged
            /// in both directions.
            /// </summary>
            public double ConvertToRenderExtent(double xamarinFormsDpUnit) => xamarinFormsDpUnit;

            public double ConvertToXamarinFormsExtent(double rendererUnit) => rendererUnit;
        }

        /// <summary>
        /// Each series reads its rows from the named data point, takes its legend name from the
        /// text id, and reads timestamps as UTC.
        /// </summary>
        private static ChartSeriesDescription Series(string dataPoint, string textId, string color) => new ChartSeriesDescription
        {
            SeriesDataPoint = dataPoint,
            SeriesDataPointTimeZoneType = DataPointTimeZoneType.Utc,
            ConfigurationMode = ConfigurationMode.Constant,
            Color = color,
            TextDescription = new TextDescription { TextId = textId },
            VerticalAxisDescription = new NumericAxisDescription { ConfigurationMode = ConfigurationMode.Constant, NumberFormat = "0.0" }
        };

        private static ChartPanelDescription TimeChartPanel() => new ChartPanelDescription
        {
            ChartType = ChartType.Analog,
            ChartSeries = new[] { Series("Temp", "T_Temp", "#FFFF0000"), Series("Press", "T_Press", "#FF0000FF") },
            TimeAxisDescription = new TimeAxisDescription { ConfigurationMode = ConfigurationMode.Constant }
        };

        [Fact]
        public void TimeAxisChartFromDataTablesHasSeriesTimeAxisAndLegend()
        {
            var data = new ChartDataAccess();
            data.Texts["T_Temp"] = "Temperature";
            data.Texts["T_Press"] = "Pressure";
            // Rows are pairs of a timestamp text and a value text. The timestamps carry no zone
            // and are read as UTC per the series setting.
            data.Values["Temp"] = new[] { new[] { "2024-01-01T10:00:00", "1.5" }, new[] { "2024-01-01T11:00:00", "3" }, new[] { "2024-01-01T12:00:00", "2" } };
            data.Values["Press"] = new[] { new[] { "2024-01-01T10:30:00", "7" }, new[] { "2024-01-01T11:30:00", "8" } };

            CreateDescriptionResult result = AxisChartDescriptionCreator.CreateDescription(TimeChartPanel(), data, null);

            Assert.False(result.HasSeriesErrors);
            var description = Assert.IsType<AxisChartDescription>(result.Description);
            Assert.Equal(new[] { "Temperature", "Pressure" }, description.ChartSeries.Select(s => s.DisplayName));
            Assert.Equal(3, description.ChartSeries[0].ChartPoints.Length);
            // The second row's 11:00 timestamp arrives as 11:00 UTC, unshifted.
            Assert.Equal(new DateTime(2024, 1, 1, 11, 0, 0, DateTimeKind.Utc), description.ChartSeries[0].ChartPoints[1].TimeStamp);
            // The time axis spans the earliest and latest timestamps over all series: 10:00 and
            // 12:00, both from Temp, with Press's 10:30 and 11:30 inside. Both ends are the
            // doubles GetDoubleFromDateTime gives for those times.
            Assert.Equal(ChartDescriptionCreatorHelper.GetDoubleFromDateTime(new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc)), description.HorizontalAxis.Min);
            Assert.Equal(ChartDescriptionCreatorHelper.GetDoubleFromDateTime(new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc)), description.HorizontalAxis.Max);
            Assert.NotEmpty(description.HorizontalAxis.Ticks);

            var chart = new AxisDrawableChart(description);
            chart.Initialize(new RendererInfo(), new DrawableSize(600, 400), null, new DrawableColor(0, 0, 0, 255));
            var texts = chart.BaseDrawableObjects.OfType<TextObject>().Select(t => t.Text).ToList();
            Assert.Contains("Temperature", texts);
            Assert.Contains("Pressure", texts);
            // One polyline is drawn per series, so two series give two.
            Assert.Equal(2, chart.BaseDrawableObjects.OfType<PolylineObject>().Count());
        }

        [Fact]
        public void TimeAxisChartWithoutDataGivesNoDescriptionAndNoDataResult()
        {
            var data = new ChartDataAccess();
            // Both data points exist but hold zero rows.
            data.Values["Temp"] = new string[0][];
            data.Values["Press"] = new string[0][];

            CreateDescriptionResult result = AxisChartDescriptionCreator.CreateDescription(TimeChartPanel(), data, null);

            Assert.Null(result.Description);
            Assert.True(result.HasSeriesErrors);
            // With every series empty there is no chart at all, and HasSeriesErrors reports it.
            Assert.All(result.SeriesResults, r => Assert.Equal(SeriesResultType.NoDataAvailable, r.ResultType));
        }

        private static ChartPanelDescription PiePanel()
        {
            // A pie uses a single series; with no series color given, the segment colors come from
            // the rows.
            var series = Series("Shares", "T_Shares", null);
            series.UnitName = "kg";
            series.NumberFormat = "0";
            return new ChartPanelDescription { ChartType = ChartType.Pie, ChartSeries = new[] { series } };
        }

        [Fact]
        public void PieChartFromCategoryRowsHasSharesAndLegend()
        {
            var data = new ChartDataAccess();
            // Each row holds a category name, a value text and a color.
            data.Values["Shares"] = new[] { new[] { "Apples", "30", "#FFFF0000" }, new[] { "Pears", "-10", "#FF00FF00" }, new[] { "Plums", "60", "#FF0000FF" } };

            CreateDescriptionResult result = PieChartDescriptionCreator.CreateDescription(PiePanel(), data);

            Assert.False(result.HasSeriesErrors);
            var description = Assert.IsType<PieChartDescription>(result.Description);
            var segments = description.Segments.ToList();
            Assert.Equal(new[] { "Apples", "Pears", "Plums" }, segments.Select(s => s.HeaderText));
            // Shares use the size of each value: -10 counts as 10, so the total is 30 + 10 + 60 =
            // 100 and the shares are 30, 10 and 60 percent. Rounding to six places absorbs
            // floating-point noise.
            Assert.Equal(new[] { 30.0, 10.0, 60.0 }, segments.Select(s => Math.Round(s.Percentage, 6)));
            Assert.Equal("#FFFF0000", segments[0].Color);
            // The description text is the value in the series number format "0", then a thin space
            // (U+2009), the unit "kg", and an opening parenthesis.
            Assert.StartsWith("60\u2009kg (", segments[2].DescriptionText);

            var chart = new PieDrawableChart(description);
            chart.Initialize(new RendererInfo(), new DrawableSize(600, 400), null, new DrawableColor(0, 0, 0, 255));
            // One arc segment is drawn per category.
            Assert.Equal(3, chart.BaseDrawableObjects.OfType<ArcSegmentObject>().Count());
            Assert.Contains("Plums", chart.BaseDrawableObjects.OfType<TextObject>().Select(t => t.Text));
        }

        [Fact]
        public void PieChartWithoutDataGivesNoDescriptionAndNoDataResult()
        {
            var data = new ChartDataAccess();
            data.Values["Shares"] = new string[0][];

            CreateDescriptionResult result = PieChartDescriptionCreator.CreateDescription(PiePanel(), data);

            Assert.Null(result.Description);
            Assert.Equal(SeriesResultType.NoDataAvailable, Assert.Single(result.SeriesResults).ResultType);
        }
    }
}
