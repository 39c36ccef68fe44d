namespace BrideVik.App.Charting
{
    /// <summary>
    /// Base of all drawing instructions. Category and Data are free-form; legend hit boxes use
    /// LegendCategoryName and an int index in Data.
    /// </summary>
    public abstract class DrawableObject
    {
        /// <summary>
        /// Series index that this drawable object belongs.
        /// </summary>
        public int? BelongsToSeriesIndex { get; set; }

        /// <summary>
        /// Get bounding rectangle of this object.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public abstract DrawableRectangle GetBounds();

        /// <summary>
        /// Hit test.
        /// </summary>
        /// <param name="hitPosition">Hit position.</param>
        /// <returns>Hit test.</returns>
        public virtual bool IsHit(DrawablePosition hitPosition)
        {
            // By default an object is never hit, so hit-testing only finds types that override
            // this.
            return false;
        }

        /// <summary>
        /// Category of this object. This can be used to group/filter objects for example in hit testing.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Optional data to associate with this object
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Optional data 2 to associate with this object
        /// </summary>
        public object Data2 { get; set; }

        protected DrawableObject()
        {
        }
    }
}
