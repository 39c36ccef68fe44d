/*
 * A line whose bounds are the box spanned by its two end points, whichever of them lies left or
 * higher.
 */
using System;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Straight line from Point1 to Point2.
    /// </summary>
    public class LineObject : DrawableObject
    {
        public DrawablePosition Point1 { get; set; }

        public DrawablePosition Point2 { get; set; }

        public DrawableColor StrokeColor { get; set; }

        public override DrawableRectangle GetBounds()
        {
            // Min and Abs keep the size non-negative: Point1 (5,8) and Point2 (2,3) give left 2,
            // top 3, width 3 and height 5.
            double left = Math.Min(Point1.X, Point2.X);
            double top = Math.Min(Point1.Y, Point2.Y);
            return new DrawableRectangle(left, top, Math.Abs(Point2.X - Point1.X), Math.Abs(Point2.Y - Point1.Y));
        }
    }
}
