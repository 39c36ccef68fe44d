namespace BrideVik.ApplicationServer.Standard.CsvFilesWriter
{
    using System;
    using System.Linq;

    public static class CsvExportUtilities
    {
        /// <summary>
        /// Returns a value that is quoted to be added to a CSV file.
        /// This is the case if the value contains the separator character, a quote or new lines.
        /// </summary>
        /// <param name="value">The value which would be part of the result value.</param>
        /// <param name="csvSeparator">The separator used in the CSV file.</param>
        /// <returns>The value with quotes added if necessary.</returns>
        public static string GetCsvQuotedValue(string value, string csvSeparator)
        {
            // Null stays null, so callers must handle a missing cell themselves.
            if (value == null) { return null; }

            // With no separator, nothing is quoted, even text that contains quotes or line breaks.
            if (string.IsNullOrEmpty(csvSeparator))
            { 
                // No separator, no validation for escape characters is necessary.
                return value;
            }

            // Quoting also applies to quotes and to a lone CR or LF. For example, a"b becomes
            // "a""b" and x;y with separator ";" becomes "x;y".
            if (value.Contains(csvSeparator)
                || value.Contains('"')
                || ContainsNewLine(value))
            {
                // Values with a separator need surrounding quotes
                // Values with quotes need escaping - convert existing quotes to '""'.

                // Doubling quotes are used to escape existing quotes.
                value = value.Replace("\"", "\"\"");

                // The value must be given in enclosing quote marks
                value = "\"" + value + "\"";
            }

            return value;
        }

        /// <summary>
        /// Replaces new line into "|".
        /// </summary>
        /// <param name="value">The value which should be converted.</param>
        /// <returns>New line was replaced "|".</returns>
        public static string GetValueWithoutNewLine(string value)
        {
            if (value == null) { return null; }

            // Only the platform line ending is replaced; a lone CR or LF from another platform
            // stays in the text.
            return value.Replace(Environment.NewLine, "|");
        }

        #region Private Static Methods

        private static bool ContainsNewLine(string appliedCell)
        {
            if (string.IsNullOrEmpty(appliedCell)) { return false; }

            return appliedCell.Contains('\r') || appliedCell.Contains('\n');
        }

        #endregion
    }
}
