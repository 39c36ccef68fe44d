namespace BrideVik.ImportExport
{
    /// <summary>
    /// Holds options and optional parameter used for import and export operations.
    /// </summary>
    public class ImportExportConfiguration
    {
        /// <summary>
        /// StorageParameter holds the file path for text-file storage; FormatParameter holds the
        /// CSV separator text.
        /// </summary>
        public ImportExportStorageType StorageType { get; private set; }
        public object StorageParameter { get; private set; }
        public ImportExportFormatType FormatType { get; private set; }
        public object FormatParameter { get; private set; }
        public bool ContainsHeader { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportConfiguration"/> class.
        /// </summary>
        /// <param name="storageType">Type of the storage.</param>
        /// <param name="storageParameter">The storage parameter.</param>
        /// <param name="formatType">Type of the export format.</param>
        /// <param name="formatParameter">The format parameter.</param>
        /// <param name="containsHeader">True, if header in serialized table.</param>
        public ImportExportConfiguration(
            ImportExportStorageType storageType, 
            object storageParameter, 
            ImportExportFormatType formatType, 
            object formatParameter, 
            bool containsHeader)
        {
            this.StorageType = storageType;
            this.StorageParameter = storageParameter;
            this.FormatType = formatType;
            this.FormatParameter = formatParameter;
            this.ContainsHeader = containsHeader;
        }
    }
}
