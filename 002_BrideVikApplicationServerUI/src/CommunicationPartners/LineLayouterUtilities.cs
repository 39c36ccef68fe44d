/*
 * Works out where a connection line should start and end between two rectangles. Each rectangle is
 * grown by a small border, and the line joining the two centres is intersected with the four edges
 * of each rectangle. For each end, the intersection nearest to the other rectangle's centre is
 * chosen, which is the point on the side facing it. If no intersection is found, that end is null
 * and the layouter hides the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public static class LineLayouterUtilities
    {
        private const double m_LineBorder = 4;

        /// <summary>
        /// Each end point is computed from the other rectangle's centre after both rectangles are
        /// inflated, so the lines stop a little short of the panels.
        /// </summary>
        public static void GetLineConnectionPoints(Rect startRect, Rect endRect, out Point? startPoint, out Point? endPoint)
        {
            startRect = InflateCentered(startRect, m_LineBorder, m_LineBorder);
            endRect = InflateCentered(endRect, m_LineBorder, m_LineBorder);
            startPoint = GetClosestIntersectionPoint(GetMidPoint(endRect), startRect);
            endPoint = GetClosestIntersectionPoint(GetMidPoint(startRect), endRect);
        }

        /// <summary>
        /// FindIntersection works with infinite lines, so a hit may lie outside the rectangle. Only
        /// hits inside the rectangle, inflated by one more unit, are kept, so that points computed
        /// on an edge are not lost to rounding.
        /// </summary>
        private static Point? GetClosestIntersectionPoint(Point point, Rect rect)
        {
            Point midPoint = GetMidPoint(rect);
            MathLine mathLine = new MathLine { x1 = point.X, y1 = point.Y, x2 = midPoint.X, y2 = midPoint.Y };
            List<MathLine> rectLines = new List<MathLine>();
            rectLines.Add(new MathLine { x1 = rect.Left, y1 = rect.Top, x2 = rect.Right, y2 = rect.Top });
            rectLines.Add(new MathLine { x1 = rect.Left, y1 = rect.Bottom, x2 = rect.Right, y2 = rect.Bottom });
            rectLines.Add(new MathLine { x1 = rect.Left, y1 = rect.Top, x2 = rect.Left, y2 = rect.Bottom });
            rectLines.Add(new MathLine { x1 = rect.Right, y1 = rect.Top, x2 = rect.Right, y2 = rect.Bottom });

            List<Point> results = new List<Point>();
            foreach (MathLine rectLine in rectLines)
            {
                MathPoint? intersection = LineIntersection.FindIntersection(mathLine, rectLine);
                if (intersection.HasValue && InflateCentered(rect, 1, 1).Contains(new Point(intersection.Value.x, intersection.Value.y)))
                {
                    results.Add(new Point(intersection.Value.x, intersection.Value.y));
                }
            }

            // The line from outside enters and leaves the rectangle, and the hit closer to the
            // outside point is the entry on the facing side. When the two centres coincide, every
            // edge counts as parallel and the result is null.
            Point? closestPoint = null;
            double closestPointDistance = 0;
            foreach (var result in results)
            {
                if (!closestPoint.HasValue)
                {
                    closestPoint = result;
                    closestPointDistance = GetDistanceNotSquared(result, point);
                }
                else
                {
                    double d = GetDistanceNotSquared(result, point);
                    if (d < closestPointDistance)
                    {
                        closestPoint = result;
                        closestPointDistance = d;
                    }
                }
            }
            return closestPoint;
        }

        /// <summary>
        /// Returns the sum of squares without a root, which is enough for comparing distances.
        /// </summary>
        private static double GetDistanceNotSquared(Point point1, Point point2)
        {
            double xDiff = Math.Abs(point1.X - point2.X);
            double yDiff = Math.Abs(point1.Y - point2.Y);
            return xDiff * xDiff + yDiff * yDiff;
        }

        private static Point GetMidPoint(Rect rect)
        {
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        /// <summary>
        /// Grows the rect by the given amounts on every side, then shifts it up and left by half of
        /// them. With 4 and a 100x50 rect at 0,0, the result is 108x58 at -6,-6.
        /// </summary>
        private static Rect InflateCentered(Rect rect, double xInflate, double yInflate)
        {
            rect.Inflate(new Size(xInflate, yInflate));
            rect.Offset(-xInflate / 2, -yInflate / 2);
            return rect;
        }
    }
}
