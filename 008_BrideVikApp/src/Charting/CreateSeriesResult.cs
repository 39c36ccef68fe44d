namespace BrideVik.App.Charting
{
    /// <summary>
    /// Description/drawable chart creation result of an arbitrary series.
    /// </summary>
    public class CreateSeriesResult
    {
        /// <summary>
        /// Display name.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Result type.
        /// </summary>
        public SeriesResultType ResultType { get; }

        /// <summary>
        /// Were the description/drawable chart successfully created.
        /// </summary>
        public bool IsSucceeded
        {
            get
            {
                // Only Succeeded counts. NoDataAvailable and every other result type make this
                // false, and HasSeriesErrors then treats them as errors.
                return ResultType == SeriesResultType.Succeeded;
            }
        }

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="displayName">Series display name.</param>
        /// <param name="resultType">Result type.</param>
        public CreateSeriesResult(string displayName, SeriesResultType resultType)
        {
            // Both values are stored unchecked. A null display name is kept as is.
            DisplayName = displayName;
            ResultType = resultType;
        }
    }
}
