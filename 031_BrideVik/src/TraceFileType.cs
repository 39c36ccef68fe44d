namespace BrideVik
{
    /// <summary>
    /// Defines possible file types for trace files.
    /// </summary>
    public enum TraceFileType
    {
        /// <summary>
        /// Text file
        /// </summary>
        Text = 0,

        /// <summary>
        /// XML file
        /// </summary>
        Xml,
    }
}
