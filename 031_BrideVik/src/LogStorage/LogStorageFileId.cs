namespace BrideVik.LogStorage
{
    /// <summary>
    /// Identifies a year and month of a log file.
    /// </summary>
    public sealed class LogStorageFileId
    {
        /// <summary>
        /// The year
        /// </summary>
        public int Year { get; private set; }

        /// <summary>
        /// The month, 1 based
        /// </summary>
        public int Month { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogStorageFileId" /> class.
        /// </summary>
        /// <param name="year">The year</param>
        /// <param name="month">The month, 1 based</param>
        public LogStorageFileId(int year, int month)
        {
            // Values are stored as given, with no range check on the month.
            Year = year;
            Month = month;
        }
    }
}
