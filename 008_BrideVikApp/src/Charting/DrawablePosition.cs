namespace BrideVik.App.Charting
{
    /// <summary>
    /// Position in a drawable chart.
    /// </summary>
    public class DrawablePosition
    {
        /// <summary>
        /// X-position.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// Y-position.
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        public DrawablePosition(double x, double y)
        {
            // Immutable: X and Y are only set here.
            X = x;
            Y = y;
        }

        /// <summary>
        /// Get a position that has been moved a specified amount.
        /// </summary>
        /// <param name="xOffset">X-offset.</param>
        /// <param name="yOffset">Y-offset.</param>
        /// <returns>Moved position.</returns>
        public DrawablePosition GetMovedPosition(double xOffset, double yOffset)
        {
            // Returns a new instance and leaves this one unchanged. (10, 5) moved by (2, -1) gives
            // (12, 4).
            return new DrawablePosition(X + xOffset, Y + yOffset);
        }
    }
}
