/*
 * Draws a line chart of recorded configuration values over time on a WPF canvas, using the shared
 * charting library. Any change to Data, the time-axis mode, the canvas size or the zoom goes
 * through RefreshChart. RefreshChart rebuilds the chart description from the data, initializes a
 * drawable chart at the canvas size, draws the base layer on mainCanvas and then draws the
 * selected-point legend on dataPointCanvas. Mouse clicks select a hit point, and zoom-in uses that
 * selection. The control also acts as the library's renderer info, measuring text and reporting
 * the available width.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.App;
using BrideVik.App.Charting;
using PclColor = BrideVik.Shared.Portable.Color;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for TimeChart.xaml
    /// </summary>
    public partial class TimeChart : UserControl, IRendererInfo
    {
        /// <summary>
        /// Null whenever the current data yields no chart; every drawing, hit-test and zoom-in path
        /// checks for this.
        /// </summary>
        AxisDrawableChart m_AxisDrawableChart;
        /// <summary>
        /// Holds the current zoom range; it is replaced, and its range reset, whenever the
        /// time-axis mode changes.
        /// </summary>
        TimeAxisZoomer m_TimeAxisZoomer;
        /// <summary>
        /// The point whose legend is drawn; it is cleared on a miss-click, on a mode switch, or
        /// when its legend layer comes back empty.
        /// </summary>
        HitChartPoint m_SelectedChartPoint;

        private const double m_FontSize = 12;
        /// <summary>
        /// Defaults to relative (cycle) mode; the callback recreates the zoomer for the new mode
        /// and redraws. WPF runs the callback only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsRelativeTimeAxisProperty =
            DependencyProperty.Register("IsRelativeTimeAxis", typeof(bool), typeof(TimeChart),
                new PropertyMetadata(true, (o, args) =>
                {
                    var chart = (TimeChart)o;
                    chart.m_TimeAxisZoomer = chart.CreateTimeZoomer();
                    chart.RefreshChart();
                }));
        readonly static DrawableColor m_ForegroundColor = new DrawableColor(0, 0, 0, 255);

        public bool IsRelativeTimeAxis
        {
            get { return (bool)GetValue(IsRelativeTimeAxisProperty); }
            set { SetValue(IsRelativeTimeAxisProperty, value); }
        }

        /// <summary>
        /// Assigning new recording data triggers a full chart rebuild.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(ConfigurationRecordingData), typeof(TimeChart), new PropertyMetadata(null, (o, args) => { ((TimeChart)o).RefreshChart(); }));

        public ConfigurationRecordingData Data
        {
            get
            {
                return (ConfigurationRecordingData)GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }

        public TimeChart()
        {
            InitializeComponent();

            this.mainCanvas.SizeChanged += mainCanvas_SizeChanged;
            this.chartToolPanel.ZoomInClicked += chartToolPanel_ZoomInClicked;
            this.chartToolPanel.ZoomOutClicked += chartToolPanel_ZoomOutClicked;
            this.chartToolPanel.ZoomDefaultClicked += chartToolPanel_ZoomDefaultClicked;

            // Created after InitializeComponent, while IsRelativeTimeAxis still holds its default
            // true, so the first zoomer uses cycle mode.
            m_TimeAxisZoomer = CreateTimeZoomer();
            this.dataPointCanvas.MouseDown += dataPointCanvas_MouseDown;
        }

        /// <summary>
        /// Renderer units and chart units are treated as equal, so both conversions return their
        /// input unchanged.
        /// </summary>
        public double ConvertToRenderExtent(double xamarinFormsDpUnit)
        {
            return xamarinFormsDpUnit;
        }

        public double ConvertToXamarinFormsExtent(double rendererUnit)
        {
            return rendererUnit;
        }

        void dataPointCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_AxisDrawableChart != null)
            {
                var point = e.GetPosition(this.mainCanvas);
                var drawablePosition = new DrawablePosition(point.X, point.Y);

                // Clicks outside the main canvas bounds are ignored and leave the current
                // selection as it was.
                if (!new Rect {Width = mainCanvas.ActualWidth, Height = mainCanvas.ActualHeight}.Contains(point))
                {
                    return;
                }

                // A hit selects that point; a miss clears the selection. Either way the legend
                // layer is redrawn below.
                var hitChartPoint = m_AxisDrawableChart.GetHitChartPoint(drawablePosition);
                if (hitChartPoint != null)
                {
                    m_SelectedChartPoint = hitChartPoint;
                }
                else
                {
                    m_SelectedChartPoint = null;
                }

                RefreshChartDataPoint();
            }
        }

        void RefreshChartDataPoint()
        {
            if (m_AxisDrawableChart != null)
            {
                try
                {
                        // Builds the legend layer for the selected point, which may be null, and
                        // renders it on the overlay canvas above the base chart.
                        var layerDrawableObjects = m_AxisDrawableChart.CreateHitChartPointLegendLayer(m_SelectedChartPoint);
                        DrawableObjectRenderer.Draw(this.dataPointCanvas, layerDrawableObjects, new FontFamily(), m_FontSize);

                        // An empty or null layer means the selected point no longer has a legend,
                        // for example after the data changed, so the selection is dropped.
                        if (layerDrawableObjects == null || !layerDrawableObjects.Any())
                        {
                            m_SelectedChartPoint = null;
                        }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
            else
            {
                // With no chart available, any stale legend is removed from the overlay.
                dataPointCanvas.Children.Clear();
            }
        }

        private Brush GetForegroundBrush()
        {
            // Turns the shared opaque black drawable color into a WPF brush through the portable
            // color type.
            var pclColor = (PclColor)m_ForegroundColor;
            var color = System.Windows.Media.Color.FromRgb(pclColor.R, pclColor.G, pclColor.B);
            var foregroundBrush = new SolidColorBrush(color);
            return foregroundBrush;
        }

        TimeAxisZoomer CreateTimeZoomer()
        {
            if (IsRelativeTimeAxis)
            {
                return new TimeAxisZoomer(TimeAxisDisplayMode.Cycles);
            }
            else
            {
                return new TimeAxisZoomer(TimeAxisDisplayMode.Time);
            }
        }

        void mainCanvas_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.RefreshChart();
        }

        void RefreshChart()
        {
            // The old chart is discarded first, so that a failure below leaves no stale chart in
            // use.
            this.m_AxisDrawableChart = null;

            try
            {
                var chart = CreateAxisChartDescription();
                if (chart != null)
                {
                    m_AxisDrawableChart = new AxisDrawableChart(chart);
                }
                else
                {
                    this.m_AxisDrawableChart = null;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                m_AxisDrawableChart = null;
            }

            if (m_AxisDrawableChart != null)
            {
                // The chart is sized to the canvas's current actual size; the base drawing and the
                // legend below both read this initialized chart.
                m_AxisDrawableChart.Initialize(this,
                                               new DrawableSize(mainCanvas.ActualWidth, mainCanvas.ActualHeight),
                                               0,
                                               m_ForegroundColor);
            }

            DrawableChart();
            RefreshChartDataPoint();
        }

        void DrawableChart()
        {
            // Before layout, the canvas has zero size and nothing is drawn; the SizeChanged
            // handler calls RefreshChart again once a real size exists.
            if (mainCanvas.ActualHeight == 0)
                return;

            if (mainCanvas.ActualWidth == 0)
                return;

            try
            {
                if (this.m_AxisDrawableChart != null)
                {
                    DrawableObjectRenderer.Draw(this.mainCanvas, m_AxisDrawableChart.BaseDrawableObjects, new FontFamily(), m_FontSize);
                }
                else
                {
                    this.mainCanvas.Children.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        AxisChartDescription CreateAxisChartDescription()
        {
            var timeAxisDisplayMode = IsRelativeTimeAxis ? TimeAxisDisplayMode.Cycles : TimeAxisDisplayMode.Time;

            SeriesData<ChartPoint[]> chartPointsWrapper = null;
            // Converts the data table into chart points for the selected display mode, using local
            // time and the zoomer's current range.
            chartPointsWrapper = ChartDescriptionCreatorHelper.GetChartPointsForTimeAxisLineChart(this.GetDataTable(), timeAxisDisplayMode, DataPointTimeZoneType.Local , m_TimeAxisZoomer.CurrentRange);

            if (!chartPointsWrapper.IsSucceeded)
            {
                return null;
            }

            double? minY;
            double? maxY;
            ChartDescriptionCreatorHelper.GetMinMaxY(chartPointsWrapper.Data, out minY, out maxY);
            // No min or max, for example with no data rows, means there is no chart, and the
            // caller clears both canvases.
            if (!minY.HasValue || !maxY.HasValue)
            {
                return null;
            }

            var effectiveMinY = minY.Value;
            var effectiveMaxY = maxY.Value;
            // The adjusted bounds, not the raw ones, become the vertical axis range and drive the
            // tick creation.
            ChartDescriptionCreatorHelper.EnsureMinMaxDifferent(ref effectiveMinY, ref effectiveMaxY);
            minY = effectiveMinY;
            maxY = effectiveMaxY;

            var chartNumericAxisTickDescriptions = ChartDescriptionCreatorHelper.CreateChartNumericAxisTickDescriptions(minY.Value, maxY.Value, "0.00", CultureInfo.CurrentCulture);

            var seriesDataDescription = new ChartSeriesDataDescription
            (
                verticalAxis: new ChartNumericAxisDescription
                (
                    min: minY.Value,
                    max: maxY.Value,
                    ticks: chartNumericAxisTickDescriptions,
                    displayName: null,
                    unitName: null,
                    numberFormat: "0.00",
                    hideDisplayNameInAxisLabel: true
                ),
                chartPoints: chartPointsWrapper.Data,
                displayName: "Data",
                lineColor: "#0000FF",
                unitName: null,
                numberFormat: "0.00",
                isVisibleInLegend: false
            );

            // When the zoomer has no range of its own, the time axis range is derived from the
            // series data itself.
            var timeAxisRange = m_TimeAxisZoomer.CurrentRange;
            if (timeAxisRange == null)
            {
                timeAxisRange = AxisChartDescriptionCreator.GetAppliedTimeAxisRange(new[] { seriesDataDescription }, null, null);
            }

            var timeLabelFormat = NumberFormat.TimeSpanFormat;
            var chartTimeAxisTickDescriptions = AxisChartDescriptionCreator.CreateTimeAxisTickDescriptions(timeAxisRange.Min, timeAxisRange.Max, timeAxisRange, timeLabelFormat, CultureInfo.CurrentCulture);
            var chartTimeAxisDescription = new HorizontalAxisDescription
            (
                min: timeAxisRange.Min,
                max: timeAxisRange.Max,
                ticks: chartTimeAxisTickDescriptions,
                displayName: null,
                unitName: null,
                numberFormat: timeLabelFormat
            );

            // The vertical axis is passed as null here because the series carries its own numeric
            // axis description.
            return new AxisChartDescription
            (
                chartType: ChartType.Line,
                chartSeries: new[] { seriesDataDescription },
                horizontalAxis: chartTimeAxisDescription,
                verticalAxis: null,
                hasCustomCategoryColors: false,
                hasLegendForCategoryNames: false
            );
        }

        /// <summary>
        /// Returns rows of [time, value] strings in invariant culture. The result is empty when
        /// Data, Values or StartedOnUtc is missing, in either mode.
        /// </summary>
        IEnumerable<string[]> GetDataTable()
        {
            List<string[]> dataValues = new List<string[]>();

            if (this.Data != null && this.Data.Values != null)
            {
                if (this.Data.StartedOnUtc.HasValue)
                {
                    if (!this.IsRelativeTimeAxis)
                    {
                        foreach (var item in this.Data.Values)
                        {
                            // In absolute mode, the raw UTC timestamp is passed on as its
                            // invariant date-time string.
                            string timeValueString = item.TimeStampUtc.ToString(CultureInfo.InvariantCulture);
                            string dataValueString = item.Value.ToString(CultureInfo.InvariantCulture);
                            dataValues.Add(new string[2] { timeValueString, dataValueString });
                        }
                    }
                    else
                    {
                        var recordingStart = this.Data.StartedOnUtc.Value;
                        foreach (var item in this.Data.Values)
                        {
                            // In relative mode, the time is the number of seconds since the
                            // recording started. For example, a value at 12:00:05.5 in a recording
                            // started at 12:00:00 becomes "5.5".
                            var time = item.TimeStampUtc - recordingStart;
                            string timeValueString = time.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                            string dataValueString = item.Value.ToString(CultureInfo.InvariantCulture);
                            dataValues.Add(new string[2] { timeValueString, dataValueString });
                        }
                    }
                }
            }
            return dataValues;
        }

        public TextExtentInfo GetTextExtent(string text, bool isBold)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Empty text gets a tiny non-zero size rather than an exact zero size.
                return new TextExtentInfo(new DrawableSize(0.000001, 0.0000001), 0);
            }

            // The DPI of the control is passed in so that the text is measured at the monitor's
            // actual pixel scale, using the same font size as the rendering.
            var dpi = VisualTreeHelper.GetDpi(this);
            var formattedText = new System.Windows.Media.FormattedText(text,
                                                                       CultureInfo.CurrentUICulture,
                                                                       FlowDirection.LeftToRight,
                                                                       new Typeface(this.FontFamily, this.FontStyle, isBold ? FontWeights.Bold : FontWeights.Regular, this.FontStretch),
                                                                       m_FontSize,
                                                                       this.Foreground,
                                                                       dpi.PixelsPerDip);
            return new TextExtentInfo(new DrawableSize(formattedText.Width, formattedText.Height), 0);
        }

        public double AvailableWidth
        {
            get { return this.mainCanvas.ActualWidth; }
        }

        void chartToolPanel_ZoomDefaultClicked(object sender, EventArgs e)
        {
            this.m_TimeAxisZoomer.ZoomDefault();
            RefreshChart();
        }

        void chartToolPanel_ZoomOutClicked(object sender, EventArgs e)
        {
            this.m_TimeAxisZoomer.ZoomOut();
            RefreshChart();
        }

        void chartToolPanel_ZoomInClicked(object sender, EventArgs e)
        {
            // Zooming in needs a built chart because the zoomer uses it, together with any
            // selected point, to choose the new range.
            if (this.m_AxisDrawableChart != null)
            {
                this.m_TimeAxisZoomer.ZoomIn(m_AxisDrawableChart, this.m_SelectedChartPoint);
                RefreshChart();
            }
        }

        private void RelativeRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before the mode switch, since a point's position differs
            // between relative and absolute time.
            m_SelectedChartPoint = null;
            IsRelativeTimeAxis = true;
        }

        private void AbsoluteRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            m_SelectedChartPoint = null;
            IsRelativeTimeAxis = false;
        }
    }
}
