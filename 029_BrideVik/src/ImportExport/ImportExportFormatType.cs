/*
 * Text formats for import and export: tab-separated text or CSV.
 */
namespace BrideVik.ImportExport
{
    public enum ImportExportFormatType
    {
        TabbedText,
        Csv
    }
}
