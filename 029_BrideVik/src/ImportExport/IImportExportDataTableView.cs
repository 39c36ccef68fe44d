/*
 * View that exports its data to a table and imports from one, with optional custom options.
 */
namespace BrideVik.ImportExport
{
	public interface IImportExportDataTableView
	{
		ImportExportDataTable Export(object customOptions = null);
        ImportResult Import(ImportExportDataTable dataTable, object customOptions = null);
	}
}
