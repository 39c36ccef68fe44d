using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.ImportExport
{
    /// <summary>
    /// Row of an <see cref="ImportExportDataTable"/>.
    /// </summary>
    public class ImportExportDataTableRow
    {
        public string[] Cells { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportDataTableRow"/> class.
        /// </summary>
        /// <param name="cells">The cells.</param>
        public ImportExportDataTableRow(IEnumerable<string> cells)
        {
            if (cells == null)
            {
                throw new ArgumentNullException("cells");
            }
            // The cells are copied into an array, so later changes to the source sequence do not
            // affect the row.
            this.Cells = cells.ToArray();
        }
    }
}
