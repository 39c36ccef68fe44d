/*
 * Lays out a pie chart, its legend and per-segment percentage labels from a PieChartDescription.
 * Initialize stores the renderer info, size and colors and then builds BaseDrawableObjects, so
 * nothing is drawable before it is called. The legend is laid out first, and its bounds decide
 * whether the pie fits to the left of it or goes below it. Arcs, tick lines and percentage labels
 * are then placed around the pie's center. GetDesiredHeight repeats the legend layout at the
 * default height to report a fitting height. The hit-testing members report nothing for pie
 * charts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Creates a drawable instruction list for a pie chart.
    /// </summary>
    public sealed class PieDrawableChart : IDrawableChart
    {
        /// <summary>
        /// Visible instructions.
        /// </summary>
        public IEnumerable<DrawableObject> BaseDrawableObjects { get; private set; }

        private readonly PieChartDescription m_PieChartDescription;
        /// <summary>
        /// These fields are assigned only by Initialize and are read by CreateDrawableObjects.
        /// </summary>
        private IRendererInfo m_RendererInfo;
        private DrawableSize m_RenderSize;
        private DrawableColor m_ForegroundColor;
        private int? m_SelectedSeriesIndex;

        /// <summary>
        /// Initialize a drawable instruction list.
        /// </summary>
        /// <param name="description">Chart description.</param>
        public PieDrawableChart(PieChartDescription description)
        {
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }
            m_PieChartDescription = description;
        }

        /// <summary>
        /// Get hit chart series index. Doesn't have any meaning in pie charts.
        /// </summary>
        /// <param name="hitPosition">Hit position.</param>
        /// <returns>Hit data series index, or null.</returns>
        public int? GetHitSeriesIndex(DrawablePosition hitPosition)
        {
            // Pie charts report no series hit.
            return null;
        }

        /// <summary>
        /// Get hit chart point.
        /// </summary>
        /// <param name="hitPosition">Hit position.</param>
        /// <returns>Hit chart point.</returns>
        public HitChartPoint GetHitChartPoint(DrawablePosition hitPosition)
        {
            return null;
        }

        /// <summary>
        /// Get hit chart point
        /// </summary>
        /// <param name="hitChartPoint">Provides the x-axis value</param>
        /// <param name="seriesIndex">Series index</param>
        /// <returns>Hit chart point</returns>
        public HitChartPoint GetHitChartPoint(HitChartPoint hitChartPoint, int seriesIndex)
        {
            return null;
        }

        /// <summary>
        /// Create a layer containing info about a hit chart point. Doesn't mean anything in pie charts.
        /// </summary>
        /// <param name="hitChartPoint">Hit chart point.</param>
        /// <returns>List of drawables.</returns>
        public IEnumerable<DrawableObject> CreateHitChartPointLegendLayer(HitChartPoint hitChartPoint)
        {
            yield break;
        }

        /// <summary>
        /// Initialize a drawable instruction list.
        /// </summary>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <param name="renderSize">Render size.</param>
        /// <param name="selectedSeriesIndex">Hit legend item index.</param>
        /// <param name="foregroundColor">Foreground color.</param>
        public void Initialize(IRendererInfo rendererInfo, DrawableSize renderSize, int? selectedSeriesIndex, DrawableColor foregroundColor)
        {
            if (rendererInfo == null)
            {
                throw new ArgumentNullException(nameof(rendererInfo));
            }
            if (renderSize == null)
            {
                throw new ArgumentNullException(nameof(renderSize));
            }
            if (foregroundColor == null)
            {
                throw new ArgumentNullException(nameof(foregroundColor));
            }

            m_RendererInfo = rendererInfo;
            m_RenderSize = renderSize;
            m_SelectedSeriesIndex = selectedSeriesIndex;
            m_ForegroundColor = foregroundColor;
            // The fields must be assigned before this call, because CreateDrawableObjects reads
            // them instead of taking parameters.
            BaseDrawableObjects = CreateDrawableObjects();
        }

        /// <summary>
        /// Get desired height.
        /// </summary>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <param name="desiredWidth">Width constraint, in Xamarin device-independent units (1/160 of an inch).</param>
        /// <returns>Height that fits the initialized chart. Depends on legends for example.</returns>
        public ChartHeight GetDesiredHeight(IRendererInfo rendererInfo, double desiredWidth)
        {
            var defaultChartHeight = DrawableChartHelper.GetDefaultChartHeightInMauiUnits();
            // The legend is laid out at the given width and the 300-unit default height, both
            // converted to render units. A fixed black color is used because only the legend
            // bounds matter here.
            var defaultSize = new DrawableSize(rendererInfo.ConvertToRenderExtent(desiredWidth), rendererInfo.ConvertToRenderExtent(defaultChartHeight));
            var drawablesForLegend = CreateDrawablesForLegend(rendererInfo, m_PieChartDescription, defaultSize, new DrawableColor(0, 0, 0, 255));
            var legendRectangle = DrawableChartHelper.GetBounds(drawablesForLegend);
            GetDesiredLegendHeight(legendRectangle, defaultSize, out double desiredLegendHeight, out bool isLegendOnRight);
            // With the legend below, the pie height and the legend height add up. With the legend
            // on the right, the larger one wins. For example, a default height of 300 and a legend
            // bottom at 120 give 420 and 300 render units, converted back before returning.
            if (!isLegendOnRight)
            {
                return new ChartHeight(rendererInfo.ConvertToXamarinFormsExtent(defaultSize.Height + desiredLegendHeight));
            }
            return new ChartHeight(rendererInfo.ConvertToXamarinFormsExtent(Math.Max(defaultSize.Height, desiredLegendHeight)));
        }

        private IEnumerable<DrawableObject> CreateDrawableObjects()
        {
            //Pie chart
            var percentageTextHeight = GetReferencePercentageTextHeight(m_RendererInfo);
            // The width of this text is reserved on both sides of the pie so the percentage labels
            // fit.
            var percentageTextWidth = m_RendererInfo.GetTextExtent("  100%", false).Size.Width;
            // This margin is subtracted above and below the pie.
            double extraSpaceArroundlegends = 1.5 * percentageTextHeight;
            var legendDrawables = CreateDrawablesForLegend(m_RendererInfo, m_PieChartDescription, m_RenderSize, m_ForegroundColor);
            var legendRectangle = DrawableChartHelper.GetBounds(legendDrawables);
            var legendLeft = legendRectangle.Left;
            var legendBottom = legendRectangle.Bottom;
            //Right side candidates (height is first height to be used)
            double rightWidth = m_RenderSize.Width;
            double rightHeight = m_RenderSize.Height;
            double rightTop = 0.0;
            // The pie sits left of the legend when the legend spans at most 45% of the width from
            // its left edge to the right edge. Otherwise it goes below the legend at full width.
            // For example, with width 400 and legend left at 250, 150 is at most 180, so the pie
            // region is 250 wide.
            if ((m_RenderSize.Width - legendLeft) <= DrawableChartHelper.MaxRightPieChartLegendWidthFactor * m_RenderSize.Width)
            {
                rightWidth = legendLeft;
            } else
            {
                //Bottom size (width is first width to be used)
                rightTop = legendBottom;
                rightHeight = m_RenderSize.Height - rightTop;
            }
            // Sizes are clamped to at least 10 so a tiny panel still yields a positive area and
            // radius.
            rightHeight = Math.Max(10.0, rightHeight);
            rightWidth = Math.Max(10.0, rightWidth);

            var pieHeight = rightHeight - extraSpaceArroundlegends - extraSpaceArroundlegends;
            var pieWidth = rightWidth - 2.0 * percentageTextWidth;
            pieHeight = Math.Max(10.0, pieHeight);
            pieWidth = Math.Max(10.0, pieWidth);
            var radius = Math.Min(pieHeight, pieWidth) / 2.0;
            // The center is shifted right by the reserved label width and lies halfway down the
            // chosen region, which starts at rightTop (0 or the legend bottom).
            var midPoint = new DrawablePosition(pieWidth / 2.0 + percentageTextWidth, rightTop + (rightHeight / 2.0));
            var pieChartArcs = new List<ArcSegmentObject>();
            double lastEnd = 0.0;
            foreach (var segment in m_PieChartDescription.Segments)
            {
                // The sweep is the percentage times 3.6, so 25% gives 90 degrees. Segments are
                // chained from 0 via lastEnd.
                var segmentSweepAngle = ((segment.Percentage / 100.0) * 360.0);
                var arc = new ArcSegmentObject() { Color = new DrawableColor(segment.Color), StartAngleInDegrees = lastEnd, EndAngleInDegrees = (segmentSweepAngle + lastEnd), MidPoint = midPoint, Radius = radius };
                // Angles are clamped just below 360 when rounded shares push the running total
                // past a full circle.
                if (arc.StartAngleInDegrees > 359.999)
                {
                    arc.StartAngleInDegrees = 359.999;
                }
                if (arc.EndAngleInDegrees > 359.999)
                {
                    arc.EndAngleInDegrees = 359.999;
                }
                // A zero or collapsed sweep gets a tiny positive width so every arc keeps its
                // start before its end.
                if (arc.StartAngleInDegrees >= arc.EndAngleInDegrees)
                {
                    arc.EndAngleInDegrees = arc.StartAngleInDegrees + 0.00001;
                }
                pieChartArcs.Add(arc);
                lastEnd += segmentSweepAngle;
            }
            //Pie chart labels
            var percentageTextObjects = new List<TextObject>();
            var spaceFormatChar = '\u2009';
            var ticklines = new List<LineObject>();
            var firstTickLength = percentageTextHeight * 0.6;
            foreach (var arc in pieChartArcs)
            {
                // Each tick points along the arc's middle angle, offset by 270 degrees, and runs
                // outward from the circle by 0.6 of the text height.
                var segmentAngle = (arc.EndAngleInDegrees + arc.StartAngleInDegrees) / 2.0 + 270.0;
                var tickline = CreateFirstTickLineObject(midPoint, radius, firstTickLength, DegreeToRadian(segmentAngle), m_ForegroundColor);
                ticklines.Add(tickline);
            }
            // The ticklines list was filled one per segment in the same order, so index i matches
            // segment i.
            var segments = m_PieChartDescription.Segments.ToArray();
            for (int i = 0; i < segments.Length; i++)
            {
                var percentageString = segments[i].Percentage.ToString("0", CultureInfo.CurrentCulture) + spaceFormatChar.ToString() + "%";
                var percentageTextExtent = m_RendererInfo.GetTextExtent(percentageString, false);
                var percentageText = new TextObject() { Text = percentageString, IsBold = false, TextColor = m_ForegroundColor, TextExtentInfo = percentageTextExtent };
                percentageText.Size = percentageTextExtent.Size;
                var tickline = ticklines[i];
                // Labels right of the center start at the tick end, while labels on the left end
                // there. Both are centered vertically on the tick end.
                if (tickline.Point2.X > midPoint.X)
                {
                    percentageText.Location = new DrawablePosition(tickline.Point2.X, tickline.Point2.Y - percentageTextExtent.Size.Height / 2.0);
                } else
                {
                    percentageText.Location = new DrawablePosition(tickline.Point2.X - percentageTextExtent.Size.Width, tickline.Point2.Y - percentageTextExtent.Size.Height / 2.0);
                }
                percentageTextObjects.Add(percentageText);               
            }
            // The list holds arcs first, then legend drawables, then percentage labels.
            var allDrawables = new List<DrawableObject>();
            allDrawables.AddRange(pieChartArcs);
            allDrawables.AddRange(legendDrawables);
            allDrawables.AddRange(percentageTextObjects);     
            return allDrawables;
        }

        /// <summary>
        /// Returns an empty list when Segments is null or empty. Otherwise each segment becomes a
        /// bold legend item indexed by its position, with its description text. The legend uses the
        /// pie layout with non-selectable items and a right border of 10% of the item height.
        /// </summary>
        private static List<DrawableObject> CreateDrawablesForLegend(IRendererInfo rendererInfo, PieChartDescription description, DrawableSize renderSize, DrawableColor foregroundColor)
        {
            var drawables = new List<DrawableObject>();
            if (description.Segments != null)
            {
                if (description.Segments.Any())
                {
                    var metrics = DrawableChartHelper.GetLegendItemMetrics(rendererInfo);
                    var rightBorderExtent = metrics.ItemHeight * 0.1;
                    var legendItems = description.Segments.Select((a, index) => new LegendItemData(index, a.HeaderText, true, new DrawableColor(a.Color), a.DescriptionText));
                    drawables = DrawableChartHelper.CreateDrawablesForLegend(rendererInfo, legendItems, metrics, foregroundColor, rightBorderExtent, renderSize, true, false);
                }
            }
            return drawables;
        }

        /// <summary>
        /// Both branches report the legend bottom as its height. Only isLegendOnRight differs,
        /// using the same 45% width rule as CreateDrawableObjects.
        /// </summary>
        private static void GetDesiredLegendHeight(DrawableRectangle legendRectangle, DrawableSize renderSize, out double desiredLegendHeight, out bool isLegendOnRight)
        {
            var legendRectangleLeft = legendRectangle.Left;
            var legendRectangleBottom = legendRectangle.Bottom;
            if ((renderSize.Width - legendRectangleLeft) > DrawableChartHelper.MaxRightPieChartLegendWidthFactor * renderSize.Width)
            {
                isLegendOnRight = false;
                desiredLegendHeight = legendRectangleBottom;
            } else
            {
                isLegendOnRight = true;
                desiredLegendHeight = legendRectangleBottom;
            }
        }

        private static double GetReferencePercentageTextHeight(IRendererInfo rendererInfo)
        {
            // The height of "0%" serves as the reference for the pie margins and tick length.
            return rendererInfo.GetTextExtent("0%", false).Size.Height;
        }

        /// <summary>
        /// Point1 lies on the circle at the given angle, and Point2 lies further out by
        /// firstTickLength along the same ray. For example, radius 100, length 6 and angle 0 give
        /// offsets (100, 0) and (106, 0) from the center.
        /// </summary>
        private static LineObject CreateFirstTickLineObject(DrawablePosition midPoint, double radius, double firstTickLength, double angleInRadian, DrawableColor color)
        {
            var cos = Math.Cos(angleInRadian);
            var sin = Math.Sin(angleInRadian);
            //First point
            var x1 = midPoint.X + cos * radius;
            var y1 = midPoint.Y + sin * radius;
            var radius2 = radius + firstTickLength; //Last point
            var x2 = midPoint.X + cos * radius2; 
            var y2 = midPoint.Y + sin * radius2;
            return new LineObject() { StrokeColor = color, Point1 = new DrawablePosition(x1, y1), Point2 = new DrawablePosition(x2, y2)};
        }

        private static double DegreeToRadian(double angle)
        {
            // For example, 180 degrees becomes π radians.
            return (Math.PI * angle) / 180.0;
        }
    }
    }
