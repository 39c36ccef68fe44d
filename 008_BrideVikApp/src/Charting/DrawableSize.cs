namespace BrideVik.App.Charting
{
    /// <summary>
    /// Size in a drawable chart.
    /// </summary>
    public class DrawableSize
    {
        /// <summary>
        /// Width.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public DrawableSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
