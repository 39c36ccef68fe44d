using System;
namespace BrideVik.ImportExport
{
    /// <summary>
    /// The result of the deserialize operation by an <see cref="IImportExportSerializer"/>.
    /// </summary>
    public class SerializerImportResult : ImportResult
    {
        public ImportExportDataTable DataTable { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerImportResult"/> class for succeeded result.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        public SerializerImportResult(ImportExportDataTable dataTable)
            :base(ImportResultType.Succeeded)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }
            this.DataTable = dataTable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerImportResult"/> class for unsucceeded result.
        /// </summary>
        public SerializerImportResult(ImportResultType resultType, string errorCell = null)
            : base(resultType, errorCell)
        {
        }
    }
}
