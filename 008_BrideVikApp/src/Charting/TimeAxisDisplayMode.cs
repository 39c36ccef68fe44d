namespace BrideVik.App.Charting
{
    /// <summary>
    /// Kind of values on the time axis.
    /// </summary>
    public enum TimeAxisDisplayMode
    {
        /// <summary>
        /// Timestamps (dates and times).
        /// </summary>
        Time,

        /// <summary>
        /// Numbers relative to a start, e.g. seconds or cycles.
        /// </summary>
        Cycles
    }
}
