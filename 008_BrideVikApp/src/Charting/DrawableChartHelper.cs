using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Stateless helpers shared by drawable charts: sizing, legend layout, axis colors and text,
    /// bounds, legend hit-testing and downsampling of positions.
    /// </summary>
    public static class DrawableChartHelper
    {
        /// <summary>
        /// Legend category name used in application objects.
        /// </summary>
        public const string LegendCategoryName = "Legend";

        /// <summary>
        /// Chart point category name used in application objects.
        /// </summary>
        public const string ChartPointName = "ChartPoint";

        /// <summary>
        /// Maximum width of a pie chart legend relative to the total chart width (when the legend is on the right).
        /// </summary>
        public const double MaxRightPieChartLegendWidthFactor = 0.45;

        /// <summary>
        /// Calculate desired size of a drawable chart.
        /// </summary>
        /// <param name="drawableChart">A drawable chart that has been initialized.</param>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <param name="widthConstraint">A maximum available horizontal space, in Maui device-independent units (1/160 of an inch).</param>
        /// <param name="heightConstraint">A maximum available vertical space, in Maui device-independent units (1/160 of an inch).</param>
        /// <returns>Desired size as Maui device-independent units.</returns>
        public static DrawableSize CalculatePreferredSizeInMauiUnits(IDrawableChart drawableChart, IRendererInfo rendererInfo, double widthConstraint, double heightConstraint)
        {
            if (rendererInfo == null)
            {
                throw new ArgumentNullException(nameof(rendererInfo));
            }
            // A width constraint that is zero, negative or infinite falls back to the default
            // width.
            double displayWidth = widthConstraint;
            if (displayWidth <= 0 || Double.IsPositiveInfinity(displayWidth))
            {
                displayWidth = GetDefaultChartWidthInMauiUnits();
            }
            // Height is only computed for an infinite or negative constraint. Zero and finite
            // values pass through unchanged. Without a chart, the raw constraint, infinite or
            // negative, is returned.
            double displayHeight = heightConstraint;
            if (Double.IsPositiveInfinity(heightConstraint) || heightConstraint < 0d)
            {
                if (drawableChart != null)
                {
                    // The chart computes its height for the width just chosen, so an unconstrained
                    // width yields the height for the default width.
                    displayHeight = drawableChart.GetDesiredHeight(rendererInfo, displayWidth).AutoHeight;
                }
            }
            return new DrawableSize(displayWidth, displayHeight);
        }

        /// <summary>
        /// Get a default chart height in MAUI device-independent units (1/160 of an inch).
        /// </summary>
        /// <returns>Default chart height.</returns>
        public static double GetDefaultChartHeightInMauiUnits()
        {
            return 300;
        }

        /// <summary>
        /// Get a default chart width in MAUI device-independent units (1/160 of an inch).
        /// </summary>
        /// <returns>Default chart width.</returns>
        public static double GetDefaultChartWidthInMauiUnits()
        {
            return 300;
        }

        /// <summary>
        /// Get legend item metrics.
        /// </summary>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <returns>Chart legend metrics.</returns>
        public static ChartLegendMetrics GetLegendItemMetrics(IRendererInfo rendererInfo)
        {
            if (rendererInfo == null)
            {
                throw new ArgumentNullException(nameof(rendererInfo));
            }
            // The measured height of this sample text is the single reference unit for all legend
            // extents.
            var rsg = rendererInfo.GetTextExtent("gÖ", true).Size.Height;
            // For a reference height of 20: box 10, box-to-text gap 5, item height 36, text height
            // 20.
            var boxExtent = rsg / 2;
            var spaceBetweenTextAndBox = boxExtent / 2;
            var lineHeight = 1.8 * rsg;
            var legendTextHeight = rsg;
            var metrics = new ChartLegendMetrics(lineHeight, legendTextHeight, boxExtent, spaceBetweenTextAndBox);
            return metrics;
        }

        /// <summary>
        /// Create drawable objects for a legend.
        /// </summary>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <param name="legendItems">Items to be displayed.</param>
        /// <param name="legendMetrics">Legend extents for example.</param>
        /// <param name="foregroundColor">Text color.</param>
        /// <param name="rightBorderExtent">Legend will be drawn on the left of this distance from the right edge.</param>
        /// <param name="panelSize">Chart panel size.</param>
        /// <param name="isPieLegend">Is this pie chart legend?</param>
        /// <param name="areItemsSelectable">Can legend items be selected</param>
        /// <returns>List of drawable objects</returns>
        public static List<DrawableObject> CreateDrawablesForLegend(IRendererInfo rendererInfo, IEnumerable<LegendItemData> legendItems, ChartLegendMetrics legendMetrics, DrawableColor foregroundColor, double rightBorderExtent, DrawableSize panelSize, bool isPieLegend, bool areItemsSelectable)
        {
            if (rendererInfo == null)
            {
                throw new ArgumentNullException(nameof(rendererInfo));
            }
            if (legendItems == null)
            {
                throw new ArgumentNullException(nameof(legendItems));
            }
            if (legendMetrics == null)
            {
                throw new ArgumentNullException(nameof(legendMetrics));
            }
            if (foregroundColor == null)
            {
                throw new ArgumentNullException(nameof(foregroundColor));
            }
            if (panelSize == null)
            {
                throw new ArgumentNullException(nameof(panelSize));
            }
            // An empty item list yields an empty list, never null, so callers can always enumerate
            // the result.
            if (!legendItems.Any())
            {
                return new List<DrawableObject>();
            }
            var legendHeaderDrawables = new List<TextObject>();
            var legendDescriptionDrawables = new List<TextObject>();
            var legendBoxObjects = new List<BoxObject>();
            var selectableLegendBoxObjects = new List<BoxObject>();
            // Description texts are only created for pie legends. The description list is
            // therefore either empty or index-aligned with the headers.
            var usePieLegend = isPieLegend;
            foreach (var x in legendItems)
            {
                // IsHeaderBold acts as the selection flag, and selected headers are drawn bold.
                var legendIsSelected = x.IsHeaderBold;
                // Data carries the item index. The hit box built below copies it, so
                // GetHitSeriesIndex can return it.
                var legendText = new TextObject() { Text = x.HeaderText, IsBold = legendIsSelected, TextColor = foregroundColor, Data = x.Index};
                // Every header is measured with the same arguments whether selected or not, so the
                // layout does not shift when selection changes.
                legendText.TextExtentInfo = rendererInfo.GetTextExtent(x.HeaderText, true);
                legendHeaderDrawables.Add(legendText);
                if (usePieLegend)
                {
                    var descriptionText = new TextObject() { Text = x.DescriptionText, IsBold = false, TextColor = foregroundColor };
                    descriptionText.TextExtentInfo = rendererInfo.GetTextExtent(x.DescriptionText, false);
                    legendDescriptionDrawables.Add(descriptionText);
                }
                var legendBox = new BoxObject() { Size = new DrawableSize(legendMetrics.BoxExtent, legendMetrics.BoxExtent), FillColor = x.Color};
                legendBox.Size = new DrawableSize(legendMetrics.BoxExtent, legendMetrics.BoxExtent);
                legendBoxObjects.Add(legendBox);
            }

            //Basic key
            var maxLegendHeaderExtent = legendHeaderDrawables.Select(a => a.Size.Width).Max();
            // The widest header or description sets the text column width shared by all items. Max
            // cannot throw here because at least one item exists.
            if (legendDescriptionDrawables.Any())
            {
                var maxLegendDescriptionExtent = legendDescriptionDrawables.Select(a => a.Size.Width).Max();
                if (maxLegendDescriptionExtent > maxLegendHeaderExtent)
                {
                    maxLegendHeaderExtent = maxLegendDescriptionExtent;                 
                }
            }
            //Text (1 line height) + box (1 row height) + extra frame border (1 row height)
            var rightLegendWidth = maxLegendHeaderExtent + legendMetrics.BoxExtent + legendMetrics.BoxToTextExtent;
            // With widest text 100, box 10 and gap 5, the right part is 115, the left margin 20
            // and the total 135.
            var leftLegendWidth = 2.0 * legendMetrics.BoxExtent;
            var totalLegendWidth = rightLegendWidth + leftLegendWidth;
            // Two columns are only used while one legend column plus its margin fits in half the
            // panel width.
            var useOnlyOneColumn = (rightLegendWidth + leftLegendWidth) > 0.5*panelSize.Width;
            if (!useOnlyOneColumn & isPieLegend)
            {
                // A pie legend that would fit two columns still uses one column when it stays
                // within MaxRightPieChartLegendWidthFactor of the panel width. PieDrawableChart
                // applies the same test to place the pie left of the legend.
                useOnlyOneColumn = totalLegendWidth <= MaxRightPieChartLegendWidthFactor * panelSize.Width;
            }
            // Row pitch: pie legends use 2.2 text heights so header and description fit.
            // Non-selectable other legends use a tighter 1.2. Selectable ones use ItemHeight,
            // which is 1.8 text heights.
            var useLegendLineHeight = legendMetrics.ItemHeight;
            if (isPieLegend)
            {
                useLegendLineHeight = 2.2 * legendMetrics.TextHeight;
            } else
            {
                if (!areItemsSelectable)
                {
                    useLegendLineHeight = 1.2 * legendMetrics.TextHeight;
                }
            }

            for (int i = 0; i < legendHeaderDrawables.Count; i++)
            {
                // Items fill two columns row by row. Even indices go left (col 0) and odd ones
                // right (col 1), so item 5 lands in row 2, right column. A single item or
                // one-column mode stacks everything in the right column.
                int row = i / 2;
                int col = (i % 2);
                if (legendHeaderDrawables.Count == 1 | useOnlyOneColumn)
                {
                    col = 1;  //Right
                    row = i;
                }
                double desiredLeft;
                // The legend is right-aligned. The right column ends rightBorderExtent before the
                // panel edge, and the left column sits one right width plus the left margin
                // further in.
                if (col == 1)
                {
                    desiredLeft = panelSize.Width - rightBorderExtent - rightLegendWidth;
                }
                else
                {
                    desiredLeft = panelSize.Width - rightBorderExtent - 2.0 * rightLegendWidth - leftLegendWidth;
                }

                // Clamped to the panel's left edge so no item starts at a negative x.
                if (desiredLeft < 0.0)
                {
                    desiredLeft = 0.0;
                }
                var desiredTop = row * useLegendLineHeight;
                var boxObject = legendBoxObjects[i];
                var headerTextObject = legendHeaderDrawables[i];
                // Index i addresses all three lists, which relies on them being built in the same
                // item order.
                var descriptionTextObject = usePieLegend ? legendDescriptionDrawables[i] : null;
                //First the colored box
                boxObject.Location = new DrawablePosition(desiredLeft, desiredTop + ((legendMetrics.ItemHeight - boxObject.Height) / 2.0));
                //Then text
                var headerTextTop = desiredTop + ((legendMetrics.ItemHeight - legendMetrics.TextHeight) / 2.0);
                // The header starts after the box and the box-to-text gap. Box and header are both
                // centred within ItemHeight, not within the row pitch.
                headerTextObject.Location = new DrawablePosition(desiredLeft + legendMetrics.BoxExtent + legendMetrics.BoxToTextExtent, headerTextTop);

                if (descriptionTextObject != null)
                {
                    // The description sits one header height below the header, with the same
                    // centring offset.
                    var descriptionTop = desiredTop + headerTextObject.Size.Height + ((legendMetrics.ItemHeight - legendMetrics.TextHeight) / 2.0);
                    descriptionTextObject.Location = new DrawablePosition(desiredLeft + legendMetrics.BoxExtent + legendMetrics.BoxToTextExtent, descriptionTop);
                }

                // An unfilled hit box covers the box and text area of the row. It is tagged with
                // LegendCategoryName and the item index so GetHitSeriesIndex can find it.
                var selectableLegendBox = new BoxObject() { Location = new DrawablePosition(desiredLeft, desiredTop), Size = new DrawableSize(rightLegendWidth, legendMetrics.ItemHeight), FillColor = null, Category = LegendCategoryName, Data = headerTextObject.Data};
                selectableLegendBoxObjects.Add(selectableLegendBox);
            }

            // Union drops duplicates by the types' equality. Order is headers, colored boxes, hit
            // boxes, then descriptions.
            var drawables = legendHeaderDrawables.OfType<DrawableObject>().Union(legendBoxObjects).Union(selectableLegendBoxObjects).Union(legendDescriptionDrawables).ToList();
            return drawables;
        }

        /// <summary>
        /// Save axis tick and text metrics.
        /// </summary>
        /// <param name="rendererInfo">Renderer info.</param>
        /// <param name="tickExtent">Axis tick extent.</param>
        /// <param name="tickToTextDistanceX">X-distance from a text to a tick.</param>
        /// <param name="tickToTextDistanceY">Y-distance from a text to a tick.</param>
        public static void GetAxisTickMetrics(IRendererInfo rendererInfo, out double tickExtent, out double tickToTextDistanceX, out double tickToTextDistanceY)
        {
            if (rendererInfo == null)
            {
                throw new ArgumentNullException(nameof(rendererInfo));
            }
            // Tick sizes scale with the measured sample height. For 16: tick 2, y-distance about
            // 0.67, x-distance 0.
            var rsg = rendererInfo.GetTextExtent("gÖ", false).Size.Height;
            tickExtent = 0.125 * rsg;
            tickToTextDistanceX = 0.0;
            tickToTextDistanceY = tickExtent / 3;
        }

        /// <summary>
        /// Get color for axis.
        /// </summary>
        /// <param name="c">Base color.</param>
        /// <returns>Color for an axis.</returns>
        public static DrawableColor GetAxisColor(DrawableColor c)
        {
            // Keeps the base red, green and blue. Axes get 70 as the fourth component and grid
            // lines get 30.
            return new DrawableColor(c.R, c.G, c.B, 70);
        }

        /// <summary>
        /// Get color for grid lines.
        /// </summary>
        /// <param name="c">Base color.</param>
        /// <returns>Color for grid lines.</returns>
        public static DrawableColor GetGridLineColor(DrawableColor c)
        {
            return new DrawableColor(c.R, c.G, c.B, 30);
        }

        /// <summary>
        /// Get vertical axis text.
        /// </summary>
        /// <param name="verticalAxis">Vertical axis.</param>
        /// <returns>Text for this axis.</returns>
        public static string GetYAxisText(ChartNumericAxisDescription verticalAxis)
        {
            if (verticalAxis == null)
            {
                throw new ArgumentNullException(nameof(verticalAxis));
            }
            // Name "Speed" with unit "km/h" gives "Speed [km/h]". With the name hidden it gives
            // "[km/h]". Without a name the unit is not added and the result is empty.
            var axisText = string.Empty;
            bool hasLabel = false;
            if (!string.IsNullOrEmpty(verticalAxis.DisplayName))
            {
                if (!verticalAxis.HideDisplayNameInAxisLabel)
                {
                    axisText = verticalAxis.DisplayName;
                }
                hasLabel = true;
            }
            if (!string.IsNullOrEmpty(verticalAxis.UnitName))
            {
                if (hasLabel)
                {
                    if (!string.IsNullOrEmpty(axisText))
                    {
                        axisText += " ";
                    }
                    axisText = axisText + "[" + verticalAxis.UnitName + "]";
                }
            }
            return axisText;
        }

        /// <summary>
        /// Get minimum rectangle containing all objects in a collection.
        /// </summary>
        /// <param name="drawableObjects">Drawable objects.</param>
        /// <returns>Bounding rectangle.</returns>
        public static DrawableRectangle GetBounds(List<DrawableObject> drawableObjects)
        {
            // Null or empty input returns null, so callers must handle a missing rectangle.
            if (drawableObjects == null)
            {
                return null;
            }
            if (!drawableObjects.Any())
            {
                return null;
            }
            // Starts from inverted extremes so the first object's bounds replace them.
            var minX = Double.MaxValue;
            var maxX = Double.MinValue;
            var minY = Double.MaxValue;
            var maxY = Double.MinValue;
            foreach (var drawable in drawableObjects)
            {
                var localBounds = drawable.GetBounds();
                minX = Math.Min(minX, localBounds.Left);
                minY = Math.Min(minY, localBounds.Top);
                maxX = Math.Max(maxX, localBounds.Right);
                maxY = Math.Max(maxY, localBounds.Bottom);
            }
            return new DrawableRectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get hit data series legend index.
        /// </summary>
        /// <param name="drawablePosition">Hit position.</param>
        /// <param name="drawableObjects">Drawable object collection.</param>
        /// <returns>Hit data series, or null.</returns>
        public static int? GetHitSeriesIndex(DrawablePosition drawablePosition, IEnumerable<DrawableObject> drawableObjects)
        {
            if (drawableObjects == null)
            {
                return null;
            }
            // The first hit object in enumeration order wins. Only objects in the legend category
            // count, and other objects at the same position are passed over.
            foreach (var drawable in drawableObjects)
            {
                if (drawable.IsHit(drawablePosition))
                {
                    if (drawable.Category == LegendCategoryName)
                    {
                        // Legend-category objects must carry an int in Data.
                        // CreateDrawablesForLegend puts the item index there.
                        return (int)drawable.Data;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get down sampled positions of an original positions.
        /// </summary>
        /// <param name="originalPositions">Original positions.</param>
        /// <param name="preferredLength">Preferred length of the returned sequence. Depending on the original data the actual length can be different.</param>
        /// <returns>Down sampled positions.</returns>
        public static IEnumerable<DrawablePosition> GetDownsampledPositions(DrawablePosition[] originalPositions, int preferredLength = 1000)
        {
            // Null input gives an empty list. Input that needs no thinning is returned as the same
            // array instance.
            if (originalPositions == null)
            {
                return new List<DrawablePosition>();
            }

            //Here we assume that the original data is sorted according to time
            var keepEveryNthItem = 1;
            var lastIndex = originalPositions.Length - 1;
            if (originalPositions.Length > preferredLength)
            {
                // Bucket size is derived from the last index. 5000 points with preferred length
                // 1000 give floor(4999/1000) = 4. Up to 2000 points the bucket size stays 1 and
                // the input is returned unchanged.
                keepEveryNthItem = Convert.ToInt32(Math.Floor((lastIndex / (float)preferredLength)));
            }
            if (keepEveryNthItem == 1)
            {
                return originalPositions;
            }
            var downsampledPositions = new List<DrawablePosition>(((lastIndex / keepEveryNthItem) + 2));
            // Each window spans twice the bucket size and contributes two points. 5000 points give
            // windows of 8 and about 1250 output points.
            keepEveryNthItem *= 2;  //We take two samples
            var index = 0;
            while (index <= lastIndex)
            {
                // The window end is clamped to the last index.
                var secondIndex = Math.Min(lastIndex, (index + keepEveryNthItem - 1));
                if (secondIndex > index)
                {
                    DrawablePosition minValue = null;
                    DrawablePosition maxValue = null;
                    for (int i = index; i <= secondIndex; i++)
                    {
                        var canditate = originalPositions[i];
                        if (minValue == null)
                        {
                            minValue = canditate;
                        } else if (canditate.Y < minValue.Y)
                        {
                            minValue = canditate;
                        }
                        if (maxValue == null)
                        {
                            maxValue = canditate;
                        } else if (canditate.Y > maxValue.Y)
                        {
                            maxValue = canditate;
                        }
                    }
                    //We take both samples (if they are different)
                    if (minValue.Y == maxValue.Y)
                    {
                        // A flat window keeps its first and last point so the line still spans it.
                        // Otherwise the points with minimum and maximum Y are kept.
                        downsampledPositions.Add(originalPositions[index]);
                        downsampledPositions.Add(originalPositions[secondIndex]);
                    } else
                    {
                        downsampledPositions.Add(minValue);
                        downsampledPositions.Add(maxValue);
                    }                    
                } else
                {
                    // A one-point window can only occur at the last index, and its point is kept
                    // as is.
                    downsampledPositions.Add(originalPositions[index]);
                }
                if (index == lastIndex) //Loop check
                {
                    break;
                }
                index += keepEveryNthItem;
                // Overshooting the end jumps to lastIndex so the final point is always emitted.
                // The check above then ends the loop.
                if (index > lastIndex) //Make sure that we include the last value
                {
                    index = lastIndex;
                }
            }
            return downsampledPositions;
        }

    }
    }
