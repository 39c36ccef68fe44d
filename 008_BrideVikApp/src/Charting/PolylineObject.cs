/*
 * A polyline whose bounds span the extremes of its points, falling back to the clip rectangle or
 * an empty origin rectangle when there are none.
 */
using System.Linq;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Connected line through Points, drawn only inside ClipRectangle when one is set.
    /// </summary>
    public class PolylineObject : DrawableObject
    {
        public DrawablePosition[] Points { get; set; } = new DrawablePosition[0];

        public DrawableColor StrokeColor { get; set; }

        public bool IsBold { get; set; }

        public DrawableRectangle ClipRectangle { get; set; }

        public override DrawableRectangle GetBounds()
        {
            // Min and Max throw on an empty sequence, so the empty case returns early; Points must
            // not be null.
            if (Points.Length == 0)
            {
                return ClipRectangle ?? new DrawableRectangle(0, 0, 0, 0);
            }

            // Points (1,4), (3,2) and (6,5) give left 1, top 2, width 5 and height 3.
            double left = Points.Min(p => p.X);
            double top = Points.Min(p => p.Y);
            return new DrawableRectangle(left, top, Points.Max(p => p.X) - left, Points.Max(p => p.Y) - top);
        }
    }
}
