namespace BrideVik.App.Charting
{
    /// <summary>
    /// Measured extent of a text as the renderer will draw it.
    /// </summary>
    public class TextExtentInfo
    {
        /// <summary>
        /// Size of the text.
        /// </summary>
        public DrawableSize Size { get; }

        /// <summary>
        /// Distance of the baseline from the top of the text.
        /// </summary>
        public double Baseline { get; }

        public TextExtentInfo(DrawableSize size, double baseline)
        {
            Size = size;
            Baseline = baseline;
        }
    }
}
