namespace BrideVik
{
    /// <summary>
    /// Defines the severity of a trace.
    /// </summary>
    public enum AppTraceSeverity
    {
        /// <summary>
        /// Informational message
        /// </summary>
        Information = 0,

        /// <summary>
        /// Message related to an operating task
        /// </summary>
        Operation,

        /// <summary>
        /// Message related to an error context
        /// </summary>
        Critical,
    }
}
