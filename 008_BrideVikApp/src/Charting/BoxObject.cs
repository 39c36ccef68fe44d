/*
 * A filled or invisible rectangle whose bounds come directly from Location and Size, both starting
 * at the origin with zero size, and whose hit test reuses those bounds.
 */
namespace BrideVik.App.Charting
{
    /// <summary>
    /// Filled rectangle; without a fill color it is an invisible hit area.
    /// </summary>
    public class BoxObject : DrawableObject
    {
        public DrawablePosition Location { get; set; } = new DrawablePosition(0, 0);

        public DrawableSize Size { get; set; } = new DrawableSize(0, 0);

        public DrawableColor FillColor { get; set; }

        public double Left => Location.X;

        public double Top => Location.Y;

        public double Width => Size.Width;

        public double Height => Size.Height;

        public override DrawableRectangle GetBounds()
        {
            return new DrawableRectangle(Location.X, Location.Y, Size.Width, Size.Height);
        }

        /// <summary>
        /// Edges count as hits because Contains is inclusive: a box at (10,10) of size 5x5 is hit
        /// at (15,12) but not at (15.1,12).
        /// </summary>
        public override bool IsHit(DrawablePosition hitPosition)
        {
            return GetBounds().Contains(hitPosition);
        }
    }
}
