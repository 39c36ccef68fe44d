namespace BrideVik.App.Charting
{
    /// <summary>
    /// Axis-aligned rectangle in a drawable chart; Top is the upper edge, y grows downwards.
    /// </summary>
    public class DrawableRectangle
    {
        public double Left { get; }

        public double Top { get; }

        public double Width { get; }

        public double Height { get; }

        public double Right => Left + Width;

        public double Bottom => Top + Height;

        public DrawableSize Size => new DrawableSize(Width, Height);

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="left">Left edge.</param>
        /// <param name="top">Top edge.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public DrawableRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Edges count as inside.
        /// </summary>
        public bool Contains(DrawablePosition position)
        {
            return position.X >= Left && position.X <= Right && position.Y >= Top && position.Y <= Bottom;
        }

        /// <summary>
        /// Rectangles that only touch at an edge do not intersect.
        /// </summary>
        public bool IntersectsWith(DrawableRectangle other)
        {
            return other.Left < Right && Left < other.Right && other.Top < Bottom && Top < other.Bottom;
        }
    }
}
