namespace BrideVik.App.Charting
{
    /// <summary>
    /// Text drawn with its top left corner at Location; its size is the measured extent.
    /// </summary>
    public class TextObject : DrawableObject
    {
        public string Text { get; set; }

        public bool IsBold { get; set; }

        public DrawableColor TextColor { get; set; }

        public TextExtentInfo TextExtentInfo { get; set; }

        public DrawablePosition Location { get; set; } = new DrawablePosition(0, 0);

        private DrawableSize m_Size;

        /// <summary>
        /// The measured extent unless set otherwise.
        /// </summary>
        public DrawableSize Size
        {
            get => m_Size ?? TextExtentInfo?.Size ?? new DrawableSize(0, 0);
            set => m_Size = value;
        }

        public double Width => Size.Width;

        public double Height => Size.Height;

        public override DrawableRectangle GetBounds()
        {
            return new DrawableRectangle(Location.X, Location.Y, Size.Width, Size.Height);
        }

        public override bool IsHit(DrawablePosition hitPosition)
        {
            return GetBounds().Contains(hitPosition);
        }
    }
}
