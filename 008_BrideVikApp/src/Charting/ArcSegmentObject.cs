namespace BrideVik.App.Charting
{
    /// <summary>
    /// Filled circle segment (pie slice) around MidPoint from StartAngleInDegrees to EndAngleInDegrees.
    /// </summary>
    public class ArcSegmentObject : DrawableObject
    {
        public DrawablePosition MidPoint { get; set; }

        public double Radius { get; set; }

        public double StartAngleInDegrees { get; set; }

        public double EndAngleInDegrees { get; set; }

        public DrawableColor Color { get; set; }

        /// <summary>
        /// The bounds of the whole circle.
        /// </summary>
        public override DrawableRectangle GetBounds()
        {
            return new DrawableRectangle(MidPoint.X - Radius, MidPoint.Y - Radius, 2 * Radius, 2 * Radius);
        }
    }
}
