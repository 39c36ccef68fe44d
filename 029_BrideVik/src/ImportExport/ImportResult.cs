namespace BrideVik.ImportExport
{
    /// <summary>
    /// The result of an import operation.
    /// </summary>
    public class ImportResult
    {
        public ImportResultType ResultType { get; }
        public string ErrorCell { get; }
        public int ErrorRowNumber { get; }
        /// <summary>
        /// The counts are set only by the success constructor and stay null for error results.
        /// </summary>
        public int? NewCount { get; }
        public int? UpdatedCount { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportResult"/> class for representing an error.
        /// </summary>
        public ImportResult(ImportResultType resultType, string errorCell = null, int errorRowNumber = 0)
        {
            this.ResultType = resultType;
            this.ErrorCell = errorCell;
            this.ErrorRowNumber = errorRowNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportResult"/> class for representing succeeded operation.
        /// </summary>
        public ImportResult(int newCount, int updatedCount)
        {
            this.ResultType = ImportResultType.Succeeded;
            this.NewCount = newCount;
            this.UpdatedCount = updatedCount;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is succeeded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is succeeded; otherwise, <c>false</c>.
        /// </value>
        public bool IsSucceeded
        {
            get { return this.ResultType == ImportResultType.Succeeded; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="ImportResult"/> is an error.
        /// </summary>
        /// <param name="result">The result object to check.</param>
        /// <returns>
        ///   <c>true</c> if the result is an error; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasError(ImportResult result)
        {
            // A missing result counts as an error, so callers can test the outcome without a
            // separate null check.
            if (result == null)
            {
                return true;
            }

            return !result.IsSucceeded;
        }
    }
}
