/*
 * Turns an axis chart description into a flat list of drawable objects (legend, axes, grid lines,
 * column boxes or polylines, and invisible hit boxes) and answers hit tests against that list.
 * Initialize must run before any hit-test or hit-legend call: it stores the renderer info, size,
 * colour and selected series, builds the legend, then derives the plot rectangle from the space
 * the legend and axis labels need. After that, each series is drawn into that rectangle through a
 * CoordinateCalculator built from the horizontal axis and the shared vertical axis, or the series'
 * own axis when no shared one exists. The hit methods read the stored rectangle, the selected
 * index and the hit boxes tagged "ChartPoint" that Initialize put into BaseDrawableObjects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Shared.Portable;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Chart for which an axis and two numeric descriptors are shown.
    /// </summary>
    public class AxisDrawableChart : IDrawableChart
    {
        /// <summary>
        /// Fixed at construction and read by every drawing and hit-test method; the constructor
        /// rejects null, so it is never null.
        /// </summary>
        private readonly AxisChartDescription m_AxisChartDescription;
        /// <summary>
        /// Plot area left after the borders for the legend and axis labels are removed; set in
        /// Initialize and used for hit tests and for placing chart point legends.
        /// </summary>
        private DrawableRectangle m_ChartSeriesRectangle;
        /// <summary>
        /// Written by CreateDrawableObjectsForChartSeries only when that call draws an axis, and
        /// read by CreateChartPointLegendDrawables as the lower end of the time marker line.
        /// </summary>
        private double m_YCoordinateOfLabelAxis; //y coordinate of chart axis in absence of categories with no data point
        /// <summary>
        /// Kept from Initialize so the private drawing helpers can measure text without being
        /// passed the renderer.
        /// </summary>
        private IRendererInfo m_RendererInfo;
        private DrawableSize m_RenderSize;
        private DrawableColor m_ForegroundColor;
        /// <summary>
        /// Holds the selected index after Initialize has reset an out-of-range value to 0; null
        /// means no series is highlighted.
        /// </summary>
        private int? m_SelectedSeriesIndex;
        /// <summary>
        /// Must be set before the series drawables are built, because line chart marker boxes take
        /// their size from its BoxExtent.
        /// </summary>
        private ChartLegendMetrics m_LegendMetrics;
        /// <summary>
        /// Placed between a formatted value and its unit in the hit point value label.
        /// </summary>
        private const char m_SmallSpace = '\u2009'; //small space has better rendering in chart than actual white space

        /// <summary>
        /// Gets the AxisChartDescription object.
        /// </summary>
        public AxisChartDescription Description
        {
            get { return m_AxisChartDescription; }
        }

        /// <summary>
        /// Gets the drawable objects for the base layer (the layer on top of the background). This is null if the object is not initialized.
        /// Note that this method returns a fixed list of DrawableObject objects and these objects may be shared be subsequent calls to the same object.
        /// Thus the caller can only use these objects but they cannot mutate them.
        /// </summary>
        public IEnumerable<DrawableObject> BaseDrawableObjects { get; private set; }

        #region 'Public' Methods

        /// <summary>
        /// Initializes a new AxisDrawableChart instance based on the given arguments.
        /// </summary>
        /// <param name="description">Contains the description of the axis-based chart.</param>
        /// <exception cref="ArgumentNullException">Any of the parameter is null.</exception>
        public AxisDrawableChart(AxisChartDescription description)
        {
            // Only the description is checked here; renderer data arrives later through
            // Initialize.
            if (description == null)
            {
                throw new ArgumentNullException("description");
            }
            m_AxisChartDescription = description;
        }

        /// <summary>
        /// Initializes the chart for drawing.
        /// </summary>
        /// <param name="rendererInfo">Contains all necessary information for the drawing process.</param>
        /// <param name="renderSize">Contains the size of the rectangle that is used for drawing.</param>
        /// <param name="selectedSeriesIndex">Index of selected chart series or null if all series are drawn equally.</param>
        /// <param name="foregroundColor">A <see cref="DrawableColor"/> object that contains the foreground color.</param>
        /// <exception cref="ArgumentNullException">rendererInfo or renderSize or foregroundColor is null.</exception> 
        public void Initialize(IRendererInfo rendererInfo, DrawableSize renderSize, int? selectedSeriesIndex, DrawableColor foregroundColor)
        {
            // All three values are stored in fields and used later by the private drawing helpers,
            // so they are checked before anything is built.
            if (rendererInfo == null)
            {
                throw new ArgumentNullException("rendererInfo");
            }
            if (renderSize == null)
            {
                throw new ArgumentNullException("renderSize");
            }
            if (foregroundColor == null)
            {
                throw new ArgumentNullException("foregroundColor");
            }
            m_RendererInfo = rendererInfo;
            m_RenderSize = renderSize;
            m_ForegroundColor = foregroundColor;
            // The reset applies only when ChartSeries is non-null; an index on a chart without
            // series is stored unchanged.
            if (selectedSeriesIndex != null)
            {
                if (m_AxisChartDescription.ChartSeries != null)
                {
                    if (m_AxisChartDescription.ChartSeries.Length <= (int)selectedSeriesIndex) //this should never happen but it's better to be safe than sorry
                    {
                        selectedSeriesIndex = 0;
                    }
                }
            }
            m_SelectedSeriesIndex = selectedSeriesIndex;

            // The legend is built first because its bounds decide the top border of the plot
            // rectangle.
            var baseDrawables = new List<DrawableObject>();
            m_LegendMetrics = DrawableChartHelper.GetLegendItemMetrics(rendererInfo);
            var legendDrawables = CreateDrawablesForLegend(m_AxisChartDescription, m_RendererInfo, m_LegendMetrics, m_ForegroundColor, m_RenderSize, m_SelectedSeriesIndex);
            baseDrawables.AddRange(legendDrawables);

            //calculate regions
            bool bHasLegendForCategoryNames = m_AxisChartDescription.HasLegendForCategoryNames && m_AxisChartDescription.ChartType == ChartType.StackedColumn;
            double leftBorder = CalcuateLeftBorder(rendererInfo);
            // With a category-name legend on a stacked column chart the x tick labels are left
            // out, so no bottom space is kept for them; otherwise 1.2 legend item heights are
            // kept.
            double bottomBorder = bHasLegendForCategoryNames ? 0 : (m_LegendMetrics.ItemHeight * 1.2);
            double topBorder = m_LegendMetrics.ItemHeight;

            //compensate topBorder if necessary due to legend
            DrawableRectangle cumulativeLegendBounds = DrawableChartHelper.GetBounds(legendDrawables);
            // When there is no legend, GetBounds returns null and the top border stays at one
            // legend item height.
            if (cumulativeLegendBounds != null)
            {
                topBorder = cumulativeLegendBounds.Size.Height;

                //adjust topBorder if legend bounds and max text bounds intersect
                DrawableRectangle maxTextBounds = GetMaxAxisTextBounds(rendererInfo, leftBorder, topBorder); //by concept this method cannot return null if a legend was added in case of one series only
                // The y-axis title sits above the plot's top-left corner; if it would overlap the
                // legend, the plot is pushed down by one more text height.
                if (maxTextBounds != null && cumulativeLegendBounds.IntersectsWith(maxTextBounds))
                {
                    topBorder += m_LegendMetrics.TextHeight;
                }
            }
            // Worked example: a 400 by 300 render size with item height 20, left border 50, top
            // border 20 and bottom border 24 gives right border 4 and a plot rectangle at (50, 20)
            // of size 346 by 256.
            double rightBorder = m_LegendMetrics.ItemHeight * 0.2;

            //calculate chart series rectangle
            m_ChartSeriesRectangle = new DrawableRectangle(leftBorder, topBorder, renderSize.Width - leftBorder - rightBorder, renderSize.Height - bottomBorder - topBorder);

            // Series are added in index order, so earlier series come first in
            // BaseDrawableObjects, and the first-hit search in GetHitChartPoint follows that
            // order.
            if (m_AxisChartDescription.ChartSeries != null)
            {
                //add the drawables of each series
                //iterate over the series and let the selected series be bold
                for (int i = 0; i < m_AxisChartDescription.ChartSeries.Length; i++)
                {
                    // Only the selected series among several can be true here; the single-series
                    // half of the test cannot hold together with the Length > 1 test. The value is
                    // passed on as the series' bold flag.
                    bool shouldDrawAxisAndBox = (selectedSeriesIndex == i || m_AxisChartDescription.ChartSeries.Length == 1) && m_AxisChartDescription.ChartSeries.Length > 1;
                    // For numeric charts the axes come from the selected series or the only
                    // series; with several series and none selected, no series draws axes.
                    bool shouldDrawAxis = selectedSeriesIndex == i  || m_AxisChartDescription.ChartSeries.Length == 1;

                    // Simple and stacked column charts always take their axes from the first
                    // series only, whatever is selected.
                    if((m_AxisChartDescription.ChartType == ChartType.Simple || m_AxisChartDescription.ChartType == ChartType.StackedColumn))
                    {
                        shouldDrawAxis = (i == 0);
                    }

                    ChartSeriesDataDescription chartSeries = m_AxisChartDescription.ChartSeries[i];
                    List<DrawableObject> chartSeriesWithOptionallyAxisDrawableObjects = CreateDrawableObjectsForChartSeries(chartSeries, shouldDrawAxisAndBox, shouldDrawAxis, m_ChartSeriesRectangle);
                    baseDrawables.AddRange(chartSeriesWithOptionallyAxisDrawableObjects);
                }
            }
            // Published only after the whole list is built, so the hit methods see null until
            // Initialize has run.
            BaseDrawableObjects = baseDrawables;
        }

        /// <summary>
        /// Gets the hit series index for the given position. Returns null if there is no hit series.
        /// </summary>
        /// <param name="hitPosition">Hit position is world coordinate of the mouse event.</param>
        /// <returns>Hit series index or null.</returns>
        public int? GetHitSeriesIndex(DrawablePosition hitPosition)
        {
            // The lookup itself is done by the shared helper over the base drawables built in
            // Initialize.
            return DrawableChartHelper.GetHitSeriesIndex(hitPosition, BaseDrawableObjects);
        }

        /// <summary>
        /// Returns HitChartPoint corresponding to SeriesType.Numeric charts.
        /// </summary>
        /// <param name="hitChartPoint">The hit chart point.</param>
        /// <param name="seriesIndex">Series index corresponding to the ChartPoint.</param>
        /// <returns>HitChartPoint instance or null.</returns>
        public HitChartPoint GetHitChartPoint(HitChartPoint hitChartPoint, int seriesIndex)
        {
            // Finds the point of the given series whose data X is closest to the X of the given
            // hit point, and compares data values rather than screen positions.
            if (hitChartPoint == null)
            {
                return null;
            }
            if (BaseDrawableObjects == null)
            {
                return null;
            }
            // An out-of-range series index yields null rather than an exception.
            if (m_AxisChartDescription.ChartSeries.Length > seriesIndex)
            {
                ChartSeriesDataDescription chartSeries = m_AxisChartDescription.ChartSeries[seriesIndex];
                int? hitIndex = null;
                double? lastHitDistance = null;
                // Worked example: for point X values 1, 3 and 7 and a hit X of 4, the distances
                // are 3, 1 and 3; index 1 wins, and X 7 does not replace it because only a
                // strictly smaller distance does.
                for (int i = 0; i < chartSeries.ChartPoints.Length; i++)
                {
                    double currentDistance = Math.Abs(chartSeries.ChartPoints[i].X - hitChartPoint.ChartPoint.X);
                    if (lastHitDistance != null)
                    {
                        if (lastHitDistance.Value > currentDistance)
                        {
                            hitIndex = i;
                            lastHitDistance = currentDistance;
                        }
                    }
                    else
                    {
                        hitIndex = i;
                        lastHitDistance = currentDistance;
                    }
                }

                // hitIndex stays null only when the series has no points.
                if (hitIndex != null)
                {
                    return new HitChartPoint(seriesIndex, chartSeries.ChartPoints[(int)hitIndex]);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a chart point near the given world position. If no chart point is "near" then null is returned.
        /// The definition of "near" depends on the character of the chart.
        /// Horizontal distance is utilized in case of SeriesType.Numeric charts.
        /// </summary>
        /// <param name="hitPosition">Hit position is world coordinate of the mouse event.</param>
        /// <returns>HitChartPoint instance or null.</returns>
        public HitChartPoint GetHitChartPoint(DrawablePosition hitPosition)
        {
            // Returns null for a null position, before Initialize, and for positions outside the
            // plot rectangle.
            if (hitPosition == null)
            {
                return null;
            }

            if (BaseDrawableObjects == null)
            {
                return null;
            }

            // hit is outside of chart series, nothing to do
            if (!m_ChartSeriesRectangle.Contains(hitPosition))
            {
                return null;
            }

            // index gets the series index of the hit, taken from the hit box's Data2 for column
            // and simple charts or from the searched series for numeric charts.
            int index = 0;
            ChartPoint hitPoint = null;
            // Column and simple charts are hit-tested through the transparent full-height
            // "ChartPoint" boxes that the series drawers add to the base list.
            if (m_AxisChartDescription.ChartType == ChartType.StackedColumn || m_AxisChartDescription.ChartType == ChartType.Simple)
            {
                int? optionalSeriesToBeSearched = m_SelectedSeriesIndex;
                if (m_AxisChartDescription.ChartType == ChartType.StackedColumn)
                {
                    optionalSeriesToBeSearched = null; //hit target over entire chart
                }
                // The first hit box in list order that matches is taken; boxes of other series are
                // skipped in a simple chart with a selection, and the search goes on.
                foreach (DrawableObject o in this.BaseDrawableObjects)
                {
                    if (o.Category == "ChartPoint")
                    {
                        if (o.IsHit(hitPosition))
                        {
                            index = (int)o.Data2;
                            // With no series restriction, any hit box counts; otherwise its Data2
                            // series index must equal the selected one.
                            if (optionalSeriesToBeSearched == null || index == optionalSeriesToBeSearched.Value)
                            {
                                hitPoint = (ChartPoint)o.Data;
                                break;
                            }
                        }
                    }
                }
            }
            else if (m_AxisChartDescription.ChartType == ChartType.Numeric)
            {
                // Numeric charts have no hit boxes; the nearest point is found by horizontal
                // screen distance within one series.
                if (m_ChartSeriesRectangle.Contains(hitPosition))
                {
                    // The selected series is searched, or series 0 if none is selected or the
                    // stored index is too large.
                    int seriesIndex = m_SelectedSeriesIndex ?? 0; //selected series index or first
                    if (seriesIndex >= m_AxisChartDescription.ChartSeries.Length)
                    {
                        seriesIndex = 0;
                    }
                    ChartSeriesDataDescription chartSeries = m_AxisChartDescription.ChartSeries[seriesIndex];
                    // The calculator must be built from the same axes as in
                    // CreateDrawableObjectsForChartSeries so that the screen X values match what
                    // was drawn.
                    ChartNumericAxisDescription verticalAxis = m_AxisChartDescription.VerticalAxis ?? chartSeries.VerticalAxis;
                    // GetXCoordinate maps a data X into the plot rectangle, so the distance below
                    // is measured in screen units against the hit position.
                    CoordinateCalculator cc = new CoordinateCalculator(m_AxisChartDescription.HorizontalAxis.Min, m_AxisChartDescription.HorizontalAxis.Max, verticalAxis.Min, verticalAxis.Max, m_ChartSeriesRectangle);

                    int? hitIndex = null;
                    double? lastHitDistance = null;
                    // Ties keep the earlier point, because only a strictly smaller distance
                    // replaces the current best.
                    for (int i = 0; i < chartSeries.ChartPoints.Length; i++)
                    {
                        double currentDistance = Math.Abs(cc.GetXCoordinate(chartSeries.ChartPoints[i].X) - hitPosition.X);
                        if (lastHitDistance != null)
                        {
                            if (lastHitDistance.Value > currentDistance)
                            {
                                hitIndex = i;
                                lastHitDistance = currentDistance;
                            }
                        }
                        else
                        {
                            hitIndex = i;
                            lastHitDistance = currentDistance;
                        }
                    }

                    if (hitIndex != null)
                    {
                        hitPoint = chartSeries.ChartPoints[(int)hitIndex];
                        index = seriesIndex;
                    }
                }
            }

            if (hitPoint != null)
            {
                return new HitChartPoint(index, hitPoint);
            }

            return null;
        }

        /// <summary>
        /// Creates chart point legend drawable objects for the given chart point and its series.
        /// </summary>
        /// <param name="hitChartPoint">Chart point-series hit.</param>
        /// <returns>Chart point legend drawables.</returns>
        public IEnumerable<DrawableObject> CreateHitChartPointLegendLayer(HitChartPoint hitChartPoint)
        {
            // Builds the pop-up labels for one hit point: a time label on numeric charts and a
            // value label on all charts, each a line plus a boxed text.
            var legendDrawables = new List<DrawableObject>();
            if (hitChartPoint == null)
            {
                return new DrawableObject[0];
            }
            int seriesIndex = hitChartPoint.SeriesIndex;
            // An empty array is returned for a null hit, an out-of-range series index, no point
            // with exactly the same X, or a point outside the plot rectangle.
            if (m_AxisChartDescription.ChartSeries.Length <= seriesIndex)
            {
                return new DrawableObject[0];
            }
            ChartSeriesDataDescription chartSeries = m_AxisChartDescription.ChartSeries[seriesIndex];
            ChartNumericAxisDescription verticalAxis = m_AxisChartDescription.VerticalAxis ?? chartSeries.VerticalAxis;
            ChartPoint hitPoint = null;
            double x = hitChartPoint.ChartPoint.X;
            // The point is found again by exact equality of X, and the first match wins when X
            // values repeat.
            foreach (ChartPoint pt in chartSeries.ChartPoints)
            {
                if (pt.X == x)
                {
                    hitPoint = pt;
                    break;
                }
            }
            if (hitPoint == null)
            {
                return new DrawableObject[0];
            }
            // Axes are resolved the same way as when the series was drawn, so the anchor falls on
            // the drawn point.
            CoordinateCalculator cc = new CoordinateCalculator(m_AxisChartDescription.HorizontalAxis.Min, m_AxisChartDescription.HorizontalAxis.Max, verticalAxis.Min, verticalAxis.Max, m_ChartSeriesRectangle);
            double centerX = cc.GetXCoordinate(hitPoint.X);
            double centerY = cc.GetYCoordinate(hitPoint.Y);
            // A point whose data lies beyond the axis range maps outside the rectangle and gets no
            // label.
            if (!cc.SeriesChartRectangle.Contains(new DrawablePosition(centerX, centerY)))
            {
                return new DrawableObject[0];
            }
            DrawablePosition anchorPosition = null;
            // For column and simple charts the anchor X is the middle of the matching box, and the
            // anchor Y is the point's value.
            if (m_AxisChartDescription.ChartType == ChartType.StackedColumn || m_AxisChartDescription.ChartType == ChartType.Simple)
            {
                foreach (DrawableObject drawableObj in this.BaseDrawableObjects)
                {
                    var boxObj = drawableObj as BoxObject;
                    if (boxObj != null)
                    {
                        var dataCP = drawableObj.Data as ChartPoint;
                        var dataInt = drawableObj.Data2 as int?;
                        // Only the hit boxes carry a ChartPoint in Data and a series index in
                        // Data2, so the fill boxes of columns never match here.
                        if (dataCP != null && dataCP.X == hitPoint.X && dataInt != null && dataInt.Value == seriesIndex)
                        {
                            // In a simple chart the hit box is centred on the point's X, and in a
                            // column chart it covers just this series' column, so the middle lies
                            // on the drawn column.
                            anchorPosition = new DrawablePosition(boxObj.Left + (boxObj.Width / 2), cc.GetYCoordinate(hitPoint.Y));
                            break;
                        }
                    }
                }
            }
            else if (m_AxisChartDescription.ChartType == ChartType.Numeric)
            {
                // Numeric charts anchor directly on the point's mapped position.
                anchorPosition = new DrawablePosition(cc.GetXCoordinate(hitPoint.X), cc.GetYCoordinate(hitPoint.Y));
            }

            if (anchorPosition != null)
            {
                //add time text
                if (m_AxisChartDescription.ChartType == ChartType.Numeric)
                {
                    TimeSpan? seriesTimeSpan = null;
                    // The span is computed only when both the first and last points have
                    // timestamps; otherwise it stays null and is passed on as null.
                    if (chartSeries.ChartPoints[0].HasTimeStamp && chartSeries.ChartPoints[chartSeries.ChartPoints.Length - 1].HasTimeStamp)
                    {
                        try
                        {
                            seriesTimeSpan = chartSeries.ChartPoints[chartSeries.ChartPoints.Length - 1].TimeStamp - chartSeries.ChartPoints[0].TimeStamp;
                        }
                        catch (Exception)
                        {
                            //do nothing - something must have been wrong with the timestamps, but we don't want to kill the entire UI 
                        }
                    }
                    // The time label uses the foreground colour and isOnTimeAxis true, so it hangs
                    // below from the label axis line.
                    string timeText = GetFormattedTimeText(hitChartPoint.ChartPoint, seriesTimeSpan);
                    legendDrawables.AddRange(CreateChartPointLegendDrawables(timeText, m_ForegroundColor, anchorPosition, true));
                }

                //add Y value
                string valueUnit = verticalAxis.UnitName;
                string numberFormat = verticalAxis.NumberFormat;
                // The value is formatted with the vertical axis number format in the current
                // culture, e.g. a value of 12.5 with unit "kg" yields the formatted number, a thin
                // space and "kg".
                string valueText = ChartDescriptionCreatorHelper.GetFormattedNumericalValue(hitChartPoint.ChartPoint.Y, numberFormat, CultureInfo.CurrentCulture);
                // An empty or null unit leaves the number alone without a trailing space.
                if (!string.IsNullOrEmpty(valueUnit))
                {
                    valueText = valueText + m_SmallSpace + valueUnit;
                }

                //add text for the YValueLabel
                string markerColorString = chartSeries.Color;
                // The point's own colour is used only on stacked column charts with custom
                // category colours and a non-empty point colour; otherwise the series colour
                // outlines the value box.
                if (!string.IsNullOrEmpty(hitChartPoint.ChartPoint.Color) && m_AxisChartDescription.ChartType == ChartType.StackedColumn && m_AxisChartDescription.HasCustomCategoryColors)
                {
                    markerColorString = hitChartPoint.ChartPoint.Color;
                }
                legendDrawables.AddRange(CreateChartPointLegendDrawables(valueText, new DrawableColor(markerColorString), anchorPosition, false));
            }
            return legendDrawables;
        }

        #endregion

        #region 'Private' Methods

        /// <summary>
        /// A point with a timestamp is shown as a long date-time whose format may depend on the
        /// series span; otherwise its raw X is formatted with the horizontal axis number format.
        /// </summary>
        private string GetFormattedTimeText(ChartPoint selectedChartPoint, TimeSpan? seriesTimeSpan)
        {
            if (selectedChartPoint.HasTimeStamp)
            {
                return ChartDescriptionCreatorHelper.GetLongFormattedDateTime(CultureInfo.CurrentCulture, selectedChartPoint.TimeStamp, seriesTimeSpan);
            }
            return ChartDescriptionCreatorHelper.GetFormattedNumericalTimeValue(selectedChartPoint.X, m_AxisChartDescription.HorizontalAxis.NumberFormat, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns, in this order, a connecting line, a white box, the text and four outline lines;
        /// the box sits above the anchor for values and below the label axis for time text.
        /// </summary>
        private IEnumerable<DrawableObject> CreateChartPointLegendDrawables(string text, DrawableColor drawableColor, DrawablePosition anchorPosition, bool isOnTimeAxis)
        {
            var drawables = new List<DrawableObject>();

            //calculate box corners
            var textObj = new TextObject() { Text = text, IsBold = false, TextColor = m_ForegroundColor, TextExtentInfo = m_RendererInfo.GetTextExtent(text, false) };

            // Padding is 20% of the text height; e.g. a text height of 15 gives padding 3 and a
            // box 6 units wider and higher than the text.
            double paddingX = textObj.Size.Height * 0.2;
            double paddingY = paddingX;
            LineObject lineObj;

            //add line connecting point to box
            if (!isOnTimeAxis)
            {
                // The value marker is a short stem rising half a text height above the anchor, and
                // the box sits on its upper end.
                double markerHeight = textObj.Height / 2.0;
                lineObj = new LineObject()
                { StrokeColor = drawableColor, Point1 = anchorPosition, Point2 = new DrawablePosition(anchorPosition.X, anchorPosition.Y - markerHeight) };
                drawables.Add(lineObj);
            }
            else
            {
                // The time marker runs from the anchor to the label axis y stored by the last axis
                // drawing, in the lighter grid line colour.
                lineObj = new LineObject()
                { StrokeColor = DrawableChartHelper.GetGridLineColor(drawableColor), Point1 = anchorPosition, Point2 = new DrawablePosition(anchorPosition.X, m_YCoordinateOfLabelAxis) };
                drawables.Add(lineObj);
            }

            // The box is opaque white so it hides grid lines and series behind it.
            var boxObj = new BoxObject() { FillColor = new DrawableColor(255, 255, 255, 255), Size = new DrawableSize(textObj.Width + 2 * paddingX, textObj.Height + 2 * paddingY) };
            // By default the box bottom rests on the line's far end and the box is centred on it
            // horizontally.
            double boxTop = lineObj.Point2.Y - boxObj.Size.Height;
            double boxLeft = lineObj.Point2.X - boxObj.Width / 2.0;

            // For time text the box is moved below the label axis by the tick line length, so it
            // overlaps the tick labels rather than the plot.
            if (isOnTimeAxis) //adjust box location to avoid intersection with axes
            {
                double textHeight, boxHeight, boxWidth;
                DrawableChartHelper.GetAxisTickMetrics(m_RendererInfo, out textHeight, out boxHeight, out boxWidth);
                boxTop = lineObj.Point2.Y + textHeight - paddingY;
            }

            //adjust box so that it remains inside of renderSize
            if (boxLeft < paddingX)
            {
                boxLeft = paddingX; //left border of box
            }
            // The right clamp runs after the left one, so a box wider than the render width ends
            // up pushed past the left edge.
            if (boxLeft + boxObj.Width + paddingX > m_RenderSize.Width)
            {
                boxLeft = m_RenderSize.Width - boxObj.Width - paddingX;
            }
            // Only the left, right and top edges are kept inside the render area; the bottom is
            // not adjusted.
            if (boxTop < paddingY)
            {
                boxTop = paddingY; //top border of box
            }

            // The outline corners are taken after all clamping so the outline matches the final
            // box.
            double boxBottom = boxTop + boxObj.Height;
            double boxRight = boxLeft + boxObj.Width;

            // The text is inset by the padding on both axes, which centres it in the box.
            boxObj.Location = new DrawablePosition(boxLeft, boxTop);
            textObj.Location = new DrawablePosition(boxLeft + paddingX, boxTop + paddingY);

            //add box representation
            drawables.Add(boxObj);
            drawables.Add(textObj);

            //box outline
            drawables.Add(new LineObject()
            { StrokeColor = drawableColor, Point1 = new DrawablePosition(boxLeft, boxTop), Point2 = new DrawablePosition(boxRight, boxTop) });
            // The four outline lines go clockwise from the top-left corner and use the marker
            // colour.
            drawables.Add(new LineObject()
            { StrokeColor = drawableColor, Point1 = new DrawablePosition(boxRight, boxTop), Point2 = new DrawablePosition(boxRight, boxBottom) });
            drawables.Add(new LineObject()
            { StrokeColor = drawableColor, Point1 = new DrawablePosition(boxRight, boxBottom), Point2 = new DrawablePosition(boxLeft, boxBottom) });
            drawables.Add(new LineObject()
            { StrokeColor = drawableColor, Point1 = new DrawablePosition(boxLeft, boxBottom), Point2 = new DrawablePosition(boxLeft, boxTop) });
            return drawables;
        }

        /// <summary>
        /// Builds legend entries either for each visible series (several series) or for each
        /// category of a single-series stacked column chart with a category-name legend; otherwise
        /// the result is empty.
        /// </summary>
        private static List<DrawableObject> CreateDrawablesForLegend(AxisChartDescription description, IRendererInfo rendererInfo, ChartLegendMetrics legendMetrics, DrawableColor foregroundColor, DrawableSize panelSize, int? selectedSeriesIndex)
        {
            // The gap between legend items is 20% of an item height.
            double relItemMargin = legendMetrics.ItemHeight * 0.2;
            var data = new List<LegendItemData>();
            // Series legend items keep the series' original index even when hidden series are
            // skipped, and the selected one is flagged.
            if (description.ChartSeries != null && description.ChartSeries.Length > 1)
            {
                data = description.ChartSeries.Select((series, index) => new { Series = series, Index = index })
                    .Where(x => x.Series.IsVisibleInLegend)
                    .Select(x => new LegendItemData(x.Index, x.Series.DisplayName, selectedSeriesIndex != null && selectedSeriesIndex.Value == x.Index, new DrawableColor(x.Series.Color), null /* setting image not necessary for XCF*/)).ToList();
            }
            else if (description.HasLegendForCategoryNames && description.ChartType == ChartType.StackedColumn
                && description.ChartSeries != null && description.ChartSeries.Length == 1)
            {
                // Each category item shows the point's label text, or an empty string when it has
                // none, in the point's own colour, and is never flagged as selected.
                data = description.ChartSeries[0].ChartPoints.Select((a, index) => new LegendItemData(index, a.HasLabel ? a.Label.DisplayText : "", false, new DrawableColor(a.Color), null /* setting image not necessary for XCF*/)).ToList();
            }
            // data is non-empty only when ChartSeries is non-null, so the Length read in the call
            // below is safe to make.
            if (data.Count > 0)
            {
                // The last argument is true only for the per-series legend, not for the category
                // legend.
                return DrawableChartHelper.CreateDrawablesForLegend(rendererInfo, data, legendMetrics, foregroundColor, relItemMargin, panelSize, false, description.ChartSeries.Length > 1); // setting image not necessary for XCF
            }

            return new List<DrawableObject>();
        }

        /// <summary>
        /// Predicts where the y-axis title would be drawn, using the widest and tallest title among
        /// all series, so Initialize can test it against the legend.
        /// </summary>
        private DrawableRectangle GetMaxAxisTextBounds(IRendererInfo rendererInfo, double leftBorder, double topBorder)
        {
            double maxTextWidth = 0;
            double maxTextHeight = 0;

            // Each series' own vertical axis is measured, even when a shared vertical axis is set.
            foreach(var series in m_AxisChartDescription.ChartSeries)
            {
                string yAxisText = DrawableChartHelper.GetYAxisText(series.VerticalAxis);
                TextExtentInfo textExtent = rendererInfo.GetTextExtent(yAxisText, false);
                maxTextWidth = Math.Max(textExtent.Size.Width, maxTextWidth);
                maxTextHeight = Math.Max(textExtent.Size.Height, maxTextHeight);
            }

            // This mirrors CreateDrawablesForYAxis, which centres the title on the plot's left
            // edge and clamps it at 0.
            double left = leftBorder - (maxTextWidth / 2);
            if(left < 0)
            {
                left = 0;
            }
            // The box is placed with its bottom edge on the proposed top border.
            double top = topBorder - (maxTextHeight);
            return new DrawableRectangle(left, top, maxTextWidth, maxTextHeight);
        }

        /// <summary>
        /// Gets the desired height for the chart, if width is desiredWidth.
        /// </summary>
        /// <param name="rendererInfo">Contains the information that is used for rendering, e.g. measuring length of a string.</param>
        /// <param name="desiredWidth">A system dependent unit that represents the desired width.</param>
        /// <returns>A ChartHeight instance that represents the desired height.</returns>
        /// <remarks>This is an estimation. The real width/height is determined during Initialize.</remarks>
        /// <exception cref="ArgumentNullException">rendererInfo is null.</exception>
        public ChartHeight GetDesiredHeight(IRendererInfo rendererInfo, double desiredWidth)
        {
            // Returns an estimate that grows with the legend height; the same legend is built as
            // in Initialize, with black foreground and no selection, only to be measured.
            if (rendererInfo == null)
            {
                throw new ArgumentNullException("rendererInfo");
            }

            // The default height is in the platform's units and is converted to render units
            // before the legend is laid out.
            double desiredMauiHeight = DrawableChartHelper.GetDefaultChartHeightInMauiUnits();
            DrawableSize renderSize = new DrawableSize(rendererInfo.ConvertToRenderExtent(desiredWidth), rendererInfo.ConvertToRenderExtent(desiredMauiHeight));

            //calculate legend related height
            var legendMetrics = DrawableChartHelper.GetLegendItemMetrics(rendererInfo);
            // The legend is laid out at the desired width, so a narrower width gives more rows and
            // a taller legend.
            var heightObjects = CreateDrawablesForLegend(m_AxisChartDescription, rendererInfo, legendMetrics, new DrawableColor(0, 0, 0, 255), renderSize, null);
            // Without a legend the fixed default is returned, with 10% of it as the first value.
            DrawableRectangle cumulativeLegendBounds = DrawableChartHelper.GetBounds(heightObjects);
            if (cumulativeLegendBounds != null)
            {
                // The height grows by 60% of the legend height, for example 400 plus 0.6 times 100
                // gives 460.
                double renderHeight = renderSize.Height + 0.6 * cumulativeLegendBounds.Height;
                double min = renderSize.Height * 0.2;
                // At least 20% of the base height must remain beside the legend; e.g. base 100 and
                // legend 300 give 280, leaving -20, so the height becomes 20 plus 300, i.e. 320.
                if (renderHeight - cumulativeLegendBounds.Height < min)
                {
                    renderHeight = min + cumulativeLegendBounds.Height;
                }
                // Both values go back through ConvertToXamarinFormsExtent; the first is the legend
                // height plus four legend item heights.
                double maui = rendererInfo.ConvertToXamarinFormsExtent(renderHeight);
                return new ChartHeight(rendererInfo.ConvertToXamarinFormsExtent(cumulativeLegendBounds.Height + 4 * legendMetrics.ItemHeight), maui);
            }

            // Returns the fallback used when the chart has no legend.
            return new ChartHeight(desiredMauiHeight * 0.1, desiredMauiHeight);
        }

        /// <summary>
        /// The left border must fit the longest y tick label, the gap beside it and the tick line.
        /// </summary>
        private double CalcuateLeftBorder(IRendererInfo rendererInfo)
        {
            int maxLength = 0;
            // With a shared vertical axis only its ticks count; otherwise the ticks of every
            // series' axis are scanned.
            if (m_AxisChartDescription.VerticalAxis != null)
            {
                foreach (AxisTickDescription tick in m_AxisChartDescription.VerticalAxis.Ticks)
                {
                    if (!string.IsNullOrEmpty(tick.Text))
                    {
                        int currentLength = tick.Text.Length;
                        if (maxLength < currentLength)
                        {
                            maxLength = currentLength;
                        }
                    }
                }
            }
            else
            {
                foreach (var series in m_AxisChartDescription.ChartSeries)
                {
                    foreach (AxisTickDescription tick in series.VerticalAxis.Ticks)
                    {
                        if (!string.IsNullOrEmpty(tick.Text))
                        {
                            int currentLength = tick.Text.Length;
                            if (maxLength < currentLength)
                            {
                                maxLength = currentLength;
                            }
                        }
                    }
                }
            }

            // The longest label is measured as a run of zeros of the same length, e.g. ticks "0",
            // "50" and "100" give "000", so the width does not depend on which digits appear.
            string numberString = new string('0', maxLength);

            double maxLeftTextBoundsWidth = rendererInfo.GetTextExtent(numberString, false).Size.Width;

            double textHeight, boxHeight, boxWidth;
            DrawableChartHelper.GetAxisTickMetrics(rendererInfo, out textHeight, out boxHeight, out boxWidth);
            // The sum matches CreateDrawablesForYAxis, which draws ticks textHeight long and puts
            // labels a further boxWidth to their left.
            double leftBorder = maxLeftTextBoundsWidth + boxWidth + textHeight;
            return leftBorder;
        }

        /// <summary>
        /// Draws one series into the given rectangle and, when asked, the axes that go with it;
        /// isBoldSeries only affects line and time charts.
        /// </summary>
        private List<DrawableObject> CreateDrawableObjectsForChartSeries(ChartSeriesDataDescription chartSeries, bool isBoldSeries, bool shouldDrawAxis, DrawableRectangle chartSeriesRectangle)
        {
            var drawables = new List<DrawableObject>();
            var horizontalAxis = m_AxisChartDescription.HorizontalAxis;
            // The shared vertical axis wins over the series' own axis; the same rule is used in
            // both hit methods and in the legend layer.
            var verticalAxis = m_AxisChartDescription.VerticalAxis ?? chartSeries.VerticalAxis;
            var coordinateCalculator = new CoordinateCalculator(horizontalAxis.Min, horizontalAxis.Max, verticalAxis.Min, verticalAxis.Max, chartSeriesRectangle);

            // Axis drawables are added to the list before the series drawables.
            if (shouldDrawAxis)
            {
                drawables.AddRange(CreateDrawablesForYAxis(coordinateCalculator, verticalAxis));
                // This is where zero falls on screen; it is replaced below when zero is outside
                // the axis range.
                double yCoordinateOfZeroAxis = coordinateCalculator.GetYCoordinate(0);

                // The label axis is always the plot's bottom edge; only the zero axis moves.
                double yCoordinateOfLabelAxis;
                if (verticalAxis.Min * verticalAxis.Max > 0) //if min and max have same sign then no zero axis is drawn
                {
                    // Min and Max share a sign, e.g. Min 10 and Max 50 give 500, so zero is out of
                    // range and both lines sit at the bottom; a Min or Max of 0 gives 0 and takes
                    // the other branch.
                    yCoordinateOfLabelAxis = coordinateCalculator.SeriesChartRectangle.Bottom;
                    yCoordinateOfZeroAxis = yCoordinateOfLabelAxis;
                }
                else
                {
                    yCoordinateOfLabelAxis = coordinateCalculator.SeriesChartRectangle.Bottom;
                }

                // Stored for the time marker lines drawn later by CreateHitChartPointLegendLayer.
                m_YCoordinateOfLabelAxis = yCoordinateOfLabelAxis;
                drawables.AddRange(CreateDrawablesForXAxis(coordinateCalculator, yCoordinateOfZeroAxis, yCoordinateOfLabelAxis));
            }

            // Stacked column charts draw boxes; simple and numeric charts draw polylines.
            if (m_AxisChartDescription.ChartType == ChartType.StackedColumn)
            {
                drawables.AddRange(CreateDrawablesForColumnChartSeries(coordinateCalculator, chartSeries));
            }
            else
            {
                drawables.AddRange(CreateDrawablesForLineChartOrTimeChartSeries(coordinateCalculator, chartSeries, isBoldSeries));
            }
            return drawables;
        }

        /// <summary>
        /// Places each series in its own slot within a category width, so series sit side by side,
        /// and adds a transparent full-height hit box for each column.
        /// </summary>
        private IEnumerable<DrawableObject> CreateDrawablesForColumnChartSeries(CoordinateCalculator coordinateCalculator, ChartSeriesDataDescription chartSeries)
        {
            var drawables = new List<DrawableObject>();

            //calculate current index of chartSeries
            var allSeries = m_AxisChartDescription.ChartSeries.ToList();
            // The series' position in the description decides its slot and is stored in Data2 of
            // each hit box.
            int seriesIndex = allSeries.IndexOf(chartSeries);
            int totalCountSeries = m_AxisChartDescription.ChartSeries.Length;

            // One X unit in screen space is the width given to one category.
            double rangeOfEachColumn = coordinateCalculator.GetXCoordinate(2) - coordinateCalculator.GetXCoordinate(1);
            double emptyRangeForAllColumn = rangeOfEachColumn * 0.1;
            // Worked example: a category width of 100 leaves 10 empty on each side, and three
            // series then get (100 - 20) / 3, about 26.7 each; series 1 starts at centre - 50 + 10
            // + 26.7.
            double rangeForEachPartialColumn = (rangeOfEachColumn - emptyRangeForAllColumn * 2) / totalCountSeries;
            // Columns shorter than 1% of the plot height are stretched to that height so zero and
            // tiny values stay visible.
            double epsilon = coordinateCalculator.SeriesChartRectangle.Height * 0.01;

            foreach (ChartPoint point in chartSeries.ChartPoints)
            {
                // point.X is the category centre; the column starts half a category width to its
                // left, past the side gap and the slots of earlier series.
                double left = coordinateCalculator.GetXCoordinate(point.X) - rangeOfEachColumn / 2.0 + emptyRangeForAllColumn + rangeForEachPartialColumn * seriesIndex;
                double zeroLevel = coordinateCalculator.GetYCoordinate(0);
                double currentLevel = coordinateCalculator.GetYCoordinate(point.Y);

                bool invertColunm = false;
                // These range tests read the series' own vertical axis, while the calculator may
                // have been built from the shared one.
                if (chartSeries.VerticalAxis.Min > 0 && chartSeries.VerticalAxis.Max > 0)
                {
                    zeroLevel = coordinateCalculator.SeriesChartRectangle.Bottom;
                }
                // With an all-negative range, columns hang from the top edge.
                if (chartSeries.VerticalAxis.Min < 0 && chartSeries.VerticalAxis.Max < 0)
                {
                    zeroLevel = coordinateCalculator.SeriesChartRectangle.Top;
                    invertColunm = true;
                }
                // A range from negative up to exactly 0 also makes zero-valued columns hang
                // downward from the zero level.
                if (chartSeries.VerticalAxis.Min < 0 && chartSeries.VerticalAxis.Max <= 0)
                {
                    invertColunm = true;
                }

                // The stretch direction is the opposite of the value's sign, so positive values
                // grow toward smaller y; a zero value grows the same way unless the axis maximum
                // is 0, when it grows the other way.
                if (Math.Abs(zeroLevel - currentLevel) < epsilon)
                {
                    double fraction = -1;
                    if (point.Y != 0)
                    {
                        fraction = -Math.Sign(point.Y);
                    }
                    else if (chartSeries.VerticalAxis.Max == 0)
                    {
                        fraction = 1;
                    }
                    currentLevel = zeroLevel + fraction * epsilon;
                }

                double top;
                double height;
                // The top is the upper end of the column: currentLevel for columns rising from
                // zero, zeroLevel for falling ones; the height is the gap either way.
                if (point.Y == 0)
                {
                    if (invertColunm)
                    {
                        top = zeroLevel;
                        height = Math.Abs(currentLevel - zeroLevel);
                    }
                    else
                    {
                        top = currentLevel;
                        height = Math.Abs(currentLevel - zeroLevel);
                    }
                }
                else if (point.Y > 0)
                {
                    top = currentLevel;
                    height = Math.Abs(currentLevel - zeroLevel);
                }
                else
                {
                    top = zeroLevel;
                    height = Math.Abs(currentLevel - zeroLevel);
                }

                // Category colours apply only when custom category colours are on and the point
                // has a label; otherwise the series colour is used.
                var fillObj = new BoxObject()
                {
                    FillColor = m_AxisChartDescription.HasCustomCategoryColors && point.HasLabel ? new DrawableColor(point.Color) : new DrawableColor(chartSeries.Color),
                    Size = new DrawableSize(rangeForEachPartialColumn, height),
                    Location = new DrawablePosition(left, top)
                };
                drawables.Add(fillObj);

                // The hit box spans the whole plot height so a click anywhere above or below the
                // column in its slot still hits it.
                var hitObj = new BoxObject()
                {
                    FillColor = null,
                    Size = new DrawableSize(rangeForEachPartialColumn, coordinateCalculator.SeriesChartRectangle.Height),
                    Location = new DrawablePosition(left, coordinateCalculator.SeriesChartRectangle.Top),
                    Category="ChartPoint",
                    Data = point,
                    Data2 = seriesIndex
                };
                drawables.Add(hitObj);
            }
            return drawables;
        }

        /// <summary>
        /// Draws the series as one clipped polyline, and for simple charts or a single visible
        /// point adds marker boxes and hit boxes.
        /// </summary>
        private IEnumerable<DrawableObject> CreateDrawablesForLineChartOrTimeChartSeries(CoordinateCalculator coordinateCalculator, ChartSeriesDataDescription chartSeries, bool isBoldSeries)
        {
            var drawables = new List<DrawableObject>();
            var allSeries = m_AxisChartDescription.ChartSeries.ToList();
            // The index is stored in Data2 of the hit boxes for the hit-test methods.
            int seriesIndex = allSeries.IndexOf(chartSeries);

            var pool = new List<DrawablePosition>();
            var poolPoints = new List<ChartPoint>();

            double seriesChartRectangleLeft = coordinateCalculator.SeriesChartRectangle.Left;
            double seriesChartRectangleRight = coordinateCalculator.SeriesChartRectangle.Right;

            // Points are kept only when their screen X falls within the plot width; their Y is not
            // checked and is handled by the clip rectangle.
            foreach (ChartPoint point in chartSeries.ChartPoints)
            {
                double x = coordinateCalculator.GetXCoordinate(point.X);
                double y = coordinateCalculator.GetYCoordinate(point.Y);
                // The 0.00001 tolerance keeps points on the edges that rounding would put just
                // outside.
                if(x >= seriesChartRectangleLeft - 0.00001 && x <= seriesChartRectangleRight + 0.00001)
                {
                    pool.Add(new DrawablePosition(x, y));
                    poolPoints.Add(point);
                }
            }
            // The clip rectangle is one unit larger on every side so lines along the plot edges
            // are not cut off.
            var lineObj = new PolylineObject()
            {
                StrokeColor = new DrawableColor(chartSeries.Color),
                Points = pool.ToArray(),
                IsBold = isBoldSeries,
                ClipRectangle = new DrawableRectangle(seriesChartRectangleLeft - 1, coordinateCalculator.SeriesChartRectangle.Top - 1, coordinateCalculator.SeriesChartRectangle.Width + 2, coordinateCalculator.SeriesChartRectangle.Height + 2)
            };
            drawables.Add(lineObj);
            // Numeric charts with several visible points get only the line; hit tests for them use
            // distances instead of hit boxes.
            if (m_AxisChartDescription.ChartType == ChartType.Simple || pool.Count == 1)
            {
                // Markers are half the legend box size and are centred on the point by moving a
                // quarter of that size.
                double boxSize = m_LegendMetrics.BoxExtent / 2.0;
                double epsilon = boxSize / 2.0;
                int i = 0;
                foreach (DrawablePosition p in pool)
                {
                    var fillObj = new BoxObject()
                    {
                        FillColor = lineObj.StrokeColor,
                        Size = new DrawableSize(boxSize, boxSize),
                        Location = new DrawablePosition(p.X - epsilon, p.Y - epsilon)
                    };
                    drawables.Add(fillObj);

                    // The index here counts pooled positions, and the lookup is into the chart
                    // points kept by the range filter above, in the same order.
                    ChartPoint point = poolPoints[i];
                    // As for columns, each hit box is one X unit wide and centred on the point,
                    // spanning the full plot height.
                    double rangeOfEachColumn = coordinateCalculator.GetXCoordinate(2) - coordinateCalculator.GetXCoordinate(1);
                    double left = coordinateCalculator.GetXCoordinate(point.X) - rangeOfEachColumn / 2.0;

                    var hitObj = new BoxObject()
                    {
                        FillColor = null,
                        Size = new DrawableSize(rangeOfEachColumn, coordinateCalculator.SeriesChartRectangle.Height),
                        Location = new DrawablePosition(left, coordinateCalculator.SeriesChartRectangle.Top),
                        Category = "ChartPoint",
                        Data = point,
                        Data2 = seriesIndex
                    };
                    drawables.Add(hitObj);

                    i++;
                }
            }
            return drawables;
        }

        /// <summary>
        /// Draws the zero line, a separate label line when it differs, the unit caption at the
        /// right, and ticks with labels hanging down from the label line.
        /// </summary>
        private IEnumerable<DrawableObject> CreateDrawablesForXAxis(CoordinateCalculator coordinateCalculator, double yCoordinateOfZeroAxis, double yCoordinateOfLabelAxis)
        {
            var chartRect = coordinateCalculator.SeriesChartRectangle;

            var foregroundColor = m_ForegroundColor;
            DrawableColor axisColor = DrawableChartHelper.GetAxisColor(foregroundColor);
            double textHeight, boxHeight, boxWidth;
            DrawableChartHelper.GetAxisTickMetrics(m_RendererInfo, out textHeight, out boxHeight, out boxWidth);

            List<DrawableObject> drawables = new List<DrawableObject>();
            // The zero line spans the full plot width at the y given by the caller.
            var zeroLine = new LineObject()
            {
                StrokeColor = axisColor,
                Point1 = new DrawablePosition(chartRect.Left, yCoordinateOfZeroAxis),
                Point2 = new DrawablePosition(chartRect.Right, yCoordinateOfZeroAxis),
            };
            drawables.Add(zeroLine);
            // In the current caller both values are equal whenever zero lies outside the axis
            // range.
            if (yCoordinateOfZeroAxis != yCoordinateOfLabelAxis)
            {
                var labelLine = new LineObject()
                {
                    StrokeColor = axisColor,
                    Point1 = new DrawablePosition(chartRect.Left, yCoordinateOfLabelAxis),
                    Point2 = new DrawablePosition(chartRect.Right, yCoordinateOfLabelAxis),
                };
                drawables.Add(labelLine);
            }

            DrawableRectangle textBoundsUnitName = null;
            var axis = m_AxisChartDescription.HorizontalAxis;

            // The unit caption is right-aligned to the plot's right edge and placed boxHeight
            // below the zero axis; its bounds are kept for the overlap test below.
            if (!string.IsNullOrEmpty(axis.UnitName))
            {
                string unitText = "[" + axis.UnitName + "]";
                var textObj = new TextObject() { Text = unitText, IsBold = false, TextColor = foregroundColor, TextExtentInfo = m_RendererInfo.GetTextExtent(unitText, false) };
                textObj.Location = new DrawablePosition(coordinateCalculator.SeriesChartRectangle.Right - textObj.Size.Width, yCoordinateOfZeroAxis + boxHeight);
                drawables.Add(textObj);
                textBoundsUnitName = textObj.GetBounds();
            }

            // Ticks and labels are left out for stacked column charts with a category-name legend,
            // which also gets no bottom border in Initialize.
            bool addTicksAndValues = true;
            if (m_AxisChartDescription.HasLegendForCategoryNames && m_AxisChartDescription.ChartType == ChartType.StackedColumn)
            {
                addTicksAndValues = false; // drawn in CreateDrawablesForLegend() function for this case
            }
            if (addTicksAndValues)
            {
                // Tick marks run textHeight down from the label axis at each tick value.
                for (int i = 0; i < axis.Ticks.Length; i++)
                {
                    var tickDescription = axis.Ticks[i];
                    var tickLine = new LineObject()
                    {
                        StrokeColor = axisColor,
                        Point1 = new DrawablePosition(coordinateCalculator.GetXCoordinate(tickDescription.Value), yCoordinateOfLabelAxis),
                        Point2 = new DrawablePosition(coordinateCalculator.GetXCoordinate(tickDescription.Value), yCoordinateOfLabelAxis + textHeight),
                    };
                    drawables.Add(tickLine);

                    var tickText = new TextObject() { Text = tickDescription.Text, IsBold = false, TextColor = foregroundColor, TextExtentInfo = m_RendererInfo.GetTextExtent(tickDescription.Text, false) };
                    // Labels are centred under their tick.
                    double tickTextLeft = tickLine.Point2.X - tickText.Size.Width / 2.0;

                    // Only the last label is moved left to end at the plot's right edge; other
                    // labels may reach past it.
                    if (i == axis.Ticks.Length - 1 && tickTextLeft + tickText.Size.Width > coordinateCalculator.SeriesChartRectangle.Right)
                    {
                        tickTextLeft = coordinateCalculator.SeriesChartRectangle.Right - tickText.Size.Width;
                    }
                    // The label sits boxHeight below the end of the tick mark.
                    tickText.Location = new DrawablePosition(tickTextLeft, tickLine.Point2.Y + boxHeight);

                    // Despite the name, a true value means this label overlaps the unit caption
                    // and is dropped; the caption is kept.
                    bool shouldAddTexts = false;
                    if (!shouldAddTexts && textBoundsUnitName != null
                        && tickText.GetBounds().IntersectsWith(textBoundsUnitName))
                    {
                        shouldAddTexts = true;
                    }
                    if (!shouldAddTexts)
                    {
                        drawables.Add(tickText);
                    }
                }
            }
            return drawables;
        }

        /// <summary>
        /// Draws the vertical axis line at the plot's left edge, and for each tick a short tick
        /// mark, a full-width grid line and a label, plus the axis title above the plot.
        /// </summary>
        private List<DrawableObject> CreateDrawablesForYAxis(CoordinateCalculator coordinateCalculator, ChartNumericAxisDescription verticalAxis)
        {
            var chartRect = coordinateCalculator.SeriesChartRectangle;

            var foregroundColor = m_ForegroundColor;

            DrawableColor gridLineColor = DrawableChartHelper.GetGridLineColor(foregroundColor);
            DrawableColor axisColor = DrawableChartHelper.GetAxisColor(foregroundColor);

            double textHeight, boxHeight, boxWidth;
            DrawableChartHelper.GetAxisTickMetrics(m_RendererInfo, out textHeight, out boxHeight, out boxWidth);

            List<DrawableObject> drawables = new List<DrawableObject>();
            // The axis line spans the full plot height at its left edge.
            var yAxis = new LineObject()
            {
                StrokeColor = axisColor,
                Point1 = new DrawablePosition(chartRect.Left, chartRect.Top),
                Point2 = new DrawablePosition(chartRect.Left, chartRect.Bottom),
            };
            drawables.Add(yAxis);

            // Tick values are mapped with the same calculator as the series, so grid lines line up
            // with the data.
            foreach (AxisTickDescription tickDescription in verticalAxis.Ticks)
            {
                // The tick mark runs textHeight to the left of the axis; CalcuateLeftBorder
                // reserves that length.
                var tickLine = new LineObject()
                {
                    StrokeColor = axisColor,
                    Point1 = new DrawablePosition(chartRect.Left, coordinateCalculator.GetYCoordinate(tickDescription.Value)),
                    Point2 = new DrawablePosition(chartRect.Left - textHeight, coordinateCalculator.GetYCoordinate(tickDescription.Value)),
                };
                drawables.Add(tickLine);
                // Grid lines use the lighter grid colour and cross the whole plot at each tick
                // value.
                var gridLine = new LineObject()
                {
                    StrokeColor = gridLineColor,
                    Point1 = new DrawablePosition(chartRect.Left, coordinateCalculator.GetYCoordinate(tickDescription.Value)),
                    Point2 = new DrawablePosition(chartRect.Right, coordinateCalculator.GetYCoordinate(tickDescription.Value)),
                };
                drawables.Add(gridLine);

                var tickText = new TextObject() { Text = tickDescription.Text, IsBold = false, TextColor = foregroundColor, TextExtentInfo = m_RendererInfo.GetTextExtent(tickDescription.Text, false) };
                // The label ends boxWidth left of the tick mark and is centred vertically on it.
                tickText.Location = new DrawablePosition(tickLine.Point2.X - tickText.Size.Width - boxWidth, tickLine.Point2.Y - tickText.Size.Height / 2.0);
                drawables.Add(tickText);
            }

            // GetMaxAxisTextBounds measures this same title text to predict this placement.
            string yAxisText = DrawableChartHelper.GetYAxisText(verticalAxis);
            if (!string.IsNullOrEmpty(yAxisText))
            {
                var tickText = new TextObject() { Text = yAxisText, IsBold = false, TextColor = foregroundColor, TextExtentInfo = m_RendererInfo.GetTextExtent(yAxisText, false) };
                // The title is centred on the plot's left edge and clamped at 0 so it cannot start
                // off-screen.
                double tickTextLeft = chartRect.Left - tickText.Width / 2.0;
                if (tickTextLeft < 0)
                {
                    tickTextLeft = 0;
                }
                // The title is raised by 1.1 times its height so a small gap remains above the
                // plot.
                tickText.Location = new DrawablePosition(tickTextLeft, chartRect.Top - tickText.Height * 1.1);
                drawables.Add(tickText);
            }

            return drawables;
        }
        #endregion
    }
}
