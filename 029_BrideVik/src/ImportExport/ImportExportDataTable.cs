using System;

namespace BrideVik.ImportExport
{
    /// <summary>
    /// Class for exchanging tabular data between import/export serializer and UI.
    /// </summary>
    public class ImportExportDataTable
    {
        public string[] HeaderNames { get; private set; }
        public ImportExportDataTableRow[] Rows { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportDataTable"/> class.
        /// </summary>
        /// <param name="headerNames">The header names.</param>
        /// <param name="rows">The cells of all rows of the table.</param>
        public ImportExportDataTable(string[] headerNames, ImportExportDataTableRow[] rows)
        {
            // Rows must not be null, while HeaderNames may be null when there is no header.
            if (rows == null)
            {
                throw new ArgumentNullException("rows");
            }
            this.HeaderNames = headerNames;
            this.Rows = rows;
        }
    }
}
