/*
 * Writes a data table to, or reads one from, the target a configuration selects; Serialize reports
 * success as a bool.
 */
namespace BrideVik.ImportExport
{
    public interface IImportExportSerializer
    {
        bool Serialize(
            ImportExportConfiguration configuration,
            ImportExportDataTable dataTable);

        SerializerImportResult Deserialize(ImportExportConfiguration configuration);
    }
}
