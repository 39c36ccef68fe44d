/*
 * Positions already-measured unit panels, connection lines, an optional notes panel and debugging
 * rectangles on a Canvas, and returns the size the drawing needs. The constructor computes a grid
 * of cluster rectangles, one for each pair of horizontal and vertical location values, from the
 * panels' actual sizes. Layout then places the units in their clusters, draws lines between the
 * units' resulting positions, puts the notes below the units, and sizes the debugging rectangles
 * to the clusters. That order matters, because lines and notes read the Canvas positions that the
 * units step sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    class Layouter
    {

        /// <summary>
        /// The panels must already have their ActualWidth and ActualHeight when this runs, since
        /// the cluster grid is built here once and never recomputed. notesPanel may be null.
        /// </summary>
        public Layouter(IEnumerable<UnitPanel> unitPanels, IEnumerable<ConnectionLine> lines, NotesPanel notesPanel, IEnumerable<Rectangle> debuggingRectangles)
        {
            if (lines == null)
            {
                throw new ArgumentNullException("lines");
            }
            m_Units = unitPanels ?? throw new ArgumentNullException("unitPanels");
            m_Lines = lines;
            m_NotesPanel = notesPanel;
            m_DebuggingRectangles = debuggingRectangles;
            m_ClusterInfos = CreateClusterInfos();
        }


        /// <summary>
        /// Vertical gap between panels stacked in the overflow column.
        /// </summary>
        private const int m_ClusterUnitSpacing = 4;
        /// <summary>
        /// Gap between columns, and between rows that contain at least one panel.
        /// </summary>
        private const int m_ClusterSpacing = 100;
        /// <summary>
        /// Margin around the whole area. It is also the width used for Far panels when aiming lines
        /// at them.
        /// </summary>
        public const int AreaBorder = 5;
        private readonly IEnumerable<UnitPanel> m_Units;
        private readonly IEnumerable<ConnectionLine> m_Lines;
        private readonly NotesPanel m_NotesPanel;
        private readonly IEnumerable<Rectangle> m_DebuggingRectangles;
        private readonly List<ClusterInfo> m_ClusterInfos;




        /// <summary>
        /// Size is the bottom-right of the notes panel, or of the units' bounding box when there is
        /// none, plus AreaBorder.
        /// </summary>
        public Size Layout()
        {
            LayoutUnits();
            LayoutLines();
            LayoutNotesPanel();
            LayoutDebuggingRectangles();

            Point maxPoint;
            if (m_NotesPanel != null)
            {
                maxPoint = new Point(Canvas.GetLeft(m_NotesPanel) + m_NotesPanel.ActualWidth, Canvas.GetTop(m_NotesPanel) + m_NotesPanel.ActualHeight);
            }
            else
            {
                maxPoint = GetDesiredClustersRect().BottomRight;
            }
            return new Size(maxPoint.X + AreaBorder, maxPoint.Y + AreaBorder);
        }


        /// <summary>
        /// The notes panel spans the width of the units' bounding box, starts at the left margin
        /// and sits 20 units below the lowest panel.
        /// </summary>
        private void LayoutNotesPanel()
        {
            if (m_NotesPanel != null)
            {
                var areaRect = GetDesiredClustersRect();
                m_NotesPanel.Width = areaRect.Width;
                Canvas.SetLeft(m_NotesPanel, AreaBorder);
                Canvas.SetTop(m_NotesPanel, areaRect.Bottom + 20);
            }
        }


        /// <summary>
        /// Panels with a default location are centred in their cluster, and panels flagged to sit
        /// in between are centred across a span of clusters. Panels that may overflow vertically
        /// are then stacked last, which overrides any position set for them in the first loop.
        /// </summary>
        private void LayoutUnits()
        {
            foreach (var panel in m_Units)
            {
                if (panel.UnitLocation.IsDefault)
                {
                    ClusterInfo clusterInfo = GetClusterInfo(panel.UnitLocation.HorizontalLocation, panel.UnitLocation.VerticalLocation);
                    Rect clusterRect = clusterInfo.ClusterRect;
                    Canvas.SetLeft(panel, clusterRect.Left + ((clusterRect.Width - panel.ActualWidth) / 2));
                    Canvas.SetTop(panel, clusterRect.Top + ((clusterRect.Height - panel.ActualHeight) / 2));
                }
                // The span runs from the panel's own cluster to the Middle cluster of the same
                // row, and the panel is centred in it.
                if (panel.UnitLocation.LayoutHorizontallyInbetweenNext)
                {
                    Rect rect1 = GetClusterInfo(panel.UnitLocation.HorizontalLocation, panel.UnitLocation.VerticalLocation).ClusterRect;
                    Rect rect2 = GetClusterInfo(CommunicationUnitLocationType.Middle, panel.UnitLocation.VerticalLocation).ClusterRect;

                    // Rect(Point, Point) covers both corners in whatever order they are given, so
                    // the span is also valid when the Middle column lies to the left.
                    Rect resultRect = new Rect(rect1.TopLeft, rect2.BottomRight); ;
                    Canvas.SetLeft(panel, resultRect.Left + ((resultRect.Width - panel.ActualWidth) / 2));
                    Canvas.SetTop(panel, resultRect.Top + ((resultRect.Height - panel.ActualHeight) / 2));
                }
            }

            // Overflow panels are stacked downwards at the left edge of the Far/Middle cluster, in
            // list order, 4 units apart.
            List<UnitPanel> farPanels = m_Units.Where((UnitPanel a) => { return a.UnitLocation.CanOverflowVertically; }).ToList();
            if (farPanels.Any())
            {
                double totalHeight = 0;
                foreach (var panel in farPanels)
                {
                    totalHeight += panel.ActualHeight;
                }
                totalHeight += m_ClusterUnitSpacing * (farPanels.Count - 1);


                // The panels after the first are roughly centred on the cluster's middle, with the
                // first placed above them. For heights 40, 30 and 30 and a centre at 200: total
                // 108, firstHeight 36, overflowHeight 72, start 128, giving tops 128, 172 and 206.
                double firstHeight = farPanels.First().ActualHeight - m_ClusterUnitSpacing;
                double overflowHeight = totalHeight - firstHeight;

                Rect availableRect = this.GetClusterInfo(CommunicationUnitLocationType.Far, CommunicationUnitLocationType.Middle).ClusterRect;
                double yCenter = availableRect.Top + (availableRect.Height / 2);
                double xStart = GetClusterInfo(CommunicationUnitLocationType.Far, CommunicationUnitLocationType.Middle).ClusterRect.Left;

                double usedHeight = yCenter - (overflowHeight / 2);
                usedHeight -= firstHeight;
                // A stack taller than the space above the centre is pinned to the top margin and
                // grows downwards.
                if (usedHeight < AreaBorder)
                {
                    usedHeight = AreaBorder;
                }

                foreach (var panel in farPanels)
                {
                    Canvas.SetLeft(panel, xStart);
                    Canvas.SetTop(panel, usedHeight);
                    usedHeight += m_ClusterUnitSpacing;
                    usedHeight += panel.ActualHeight;
                }
            }

        }


        /// <summary>
        /// A line without a connection point at either end is hidden together with its label.
        /// Otherwise both of its ends are shifted by the connection type's offset.
        /// </summary>
        private void LayoutLines()
        {
            foreach (var info in this.m_Lines)
            {
                Rect startRect = GetPanelRectangle(info.From);
                Rect endRect = GetPanelRectangle(info.To);

                double moveUpOrDown = 0;
                if (info.Type == CommunicationConnectionType.MoveLower)
                {
                    moveUpOrDown = 15;
                }
                else if (info.Type == CommunicationConnectionType.MoveUpper)
                {
                    moveUpOrDown = -15;
                }

                Point? startPoint;
                Point? endPoint;
                LineLayouterUtilities.GetLineConnectionPoints(startRect, endRect, out startPoint, out endPoint);
                if (startPoint.HasValue && endPoint.HasValue)
                {
                    info.Line.Visibility = System.Windows.Visibility.Visible;
                    info.Line.X1 = startPoint.Value.X;
                    info.Line.Y1 = startPoint.Value.Y + moveUpOrDown;
                    info.Line.X2 = endPoint.Value.X;
                    info.Line.Y2 = endPoint.Value.Y + moveUpOrDown;
                    if (info.TextBlock != null)
                    {
                        info.TextBlock.Visibility = System.Windows.Visibility.Visible;

                        // The label is centred on the midpoint of the unshifted ends and then
                        // moved by the same offset as the line.
                        Point linePoint = GetLineMidPoint(startPoint.Value, endPoint.Value);
                        Canvas.SetLeft(info.TextBlock, linePoint.X - (info.TextBlock.ActualWidth / 2));
                        Canvas.SetTop(info.TextBlock, moveUpOrDown + linePoint.Y - (info.TextBlock.ActualHeight / 2));
                    }
                }
                else
                {
                    info.Line.Visibility = System.Windows.Visibility.Hidden;
                    if (info.TextBlock != null)
                    {
                        info.TextBlock.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }

        private Point GetLineMidPoint(Point p1, Point p2)
        {
            return new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }

        /// <summary>
        /// Far panels are treated as an AreaBorder-wide strip at their left edge, so lines end at
        /// the near side of the stacked endpoint column instead of aiming at each panel's centre.
        /// </summary>
        private Rect GetPanelRectangle(UnitPanel panel)
        {
            double panelWidth = panel.ActualWidth;
            if (panel.UnitLocation.HorizontalLocation == CommunicationUnitLocationType.Far)
            {
                panelWidth = AreaBorder;
            }
            return new Rect(new Point(Canvas.GetLeft(panel), Canvas.GetTop(panel)), new Point(Canvas.GetLeft(panel) + panelWidth, Canvas.GetTop(panel) + panel.ActualHeight));
        }


        /// <summary>
        /// Needs one rectangle for each horizontal and vertical pair, taken in enum order with the
        /// horizontal value as the outer loop, because rects is indexed by position.
        /// </summary>
        private void LayoutDebuggingRectangles()
        {
            if (this.m_DebuggingRectangles.Any())
            {
                Rectangle[] rects = m_DebuggingRectangles.ToArray();
                int position = 0;
                foreach (CommunicationUnitLocationType horiz in Enum.GetValues(typeof(CommunicationUnitLocationType)))
                {
                    foreach (CommunicationUnitLocationType vert in Enum.GetValues(typeof(CommunicationUnitLocationType)))
                    {
                        Rectangle panel = rects[position];
                        Rect rect = this.GetClusterInfo(horiz, vert).ClusterRect;
                        Canvas.SetLeft(panel, rect.Left);
                        Canvas.SetTop(panel, rect.Top);
                        panel.Width = rect.Width;
                        panel.Height = rect.Height;
                        position++;
                    }
                }
            }
        }




        /// <summary>
        /// First throws if no cluster matches, but CreateClusterInfos adds one for every pair of
        /// enum values, so every lookup finds one.
        /// </summary>
        private ClusterInfo GetClusterInfo(CommunicationUnitLocationType horizontal, CommunicationUnitLocationType vertical)
        {
            return this.m_ClusterInfos.First((ClusterInfo a) => { return (a.Horizontal == horizontal) && (a.Vertical == vertical); });
        }

        /// <summary>
        /// Each column is as wide as its widest panel, and each row is as tall as the tallest
        /// non-overflowing panel with that vertical location in any column, so rows line up across
        /// columns. With one Near panel 200 wide, the first column spans 5 to 205 and the next one
        /// starts at 305.
        /// </summary>
        private List<ClusterInfo> CreateClusterInfos()
        {
            List<ClusterInfo> clusterInfos = new List<ClusterInfo>();
            double left = AreaBorder;

            foreach (CommunicationUnitLocationType horizontal in Enum.GetValues(typeof(CommunicationUnitLocationType)))
            {
                double top = AreaBorder;
                double maxWidth = 0;
                foreach (UnitPanel panel in this.m_Units)
                {
                    if ((panel.UnitLocation.HorizontalLocation == horizontal) && (panel.ActualWidth > maxWidth))
                    {
                        maxWidth = panel.ActualWidth;
                    }
                }
                double right = left + maxWidth;
                foreach (CommunicationUnitLocationType vertical in Enum.GetValues(typeof(CommunicationUnitLocationType)))
                {
                    double maxHeigth = 0;
                    foreach (UnitPanel panel in this.m_Units)
                    {
                        if (panel.UnitLocation.VerticalLocation == vertical)
                        {
                            // Overflow panels are stacked separately, so their height does not
                            // enlarge the Middle row.
                            if (!panel.UnitLocation.CanOverflowVertically)
                            {
                                if (panel.ActualHeight > maxHeigth)
                                {
                                    maxHeigth = panel.ActualHeight;
                                }
                            }
                        }
                    }

                    double bottom = top + maxHeigth;
                    ClusterInfo clusterInfo = new ClusterInfo(horizontal, vertical, new Rect(left, top, right - left, bottom - top));
                    clusterInfos.Add(clusterInfo);
                    top = bottom;
                    // An empty row gets zero height and no spacing, while columns are always
                    // separated by the spacing, even when empty.
                    if (maxHeigth != 0)
                    {
                        top += m_ClusterSpacing;
                    }
                }
                left = right + m_ClusterSpacing;
            }
            return clusterInfos;
        }

        /// <summary>
        /// Bounding box of all unit panels at their current Canvas positions, so it is only
        /// meaningful after LayoutUnits.
        /// </summary>
        private Rect GetDesiredClustersRect()
        {
            double maxX = 0;
            double maxY = 0;
            double minY = double.MaxValue;
            double minX = double.MaxValue;

            foreach (UnitPanel panel in this.m_Units)
            {
                double x = Canvas.GetLeft(panel);
                double y = Canvas.GetTop(panel);

                double xM = x + panel.ActualWidth;
                double yM = y + panel.ActualHeight;

                if (xM > maxX)
                {
                    maxX = xM;
                }
                if (yM > maxY)
                {
                    maxY = yM;
                }
                if (y < minY)
                {
                    minY = y;
                }
                if (x < minX)
                {
                    minX = x;
                }
            }
            return new Rect(new Point(minX, minY), new Point(maxX, maxY));
        }

    }
}
