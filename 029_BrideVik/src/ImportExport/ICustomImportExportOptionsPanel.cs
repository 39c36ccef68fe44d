/*
 * Options panel that hands its chosen custom options to an import or export.
 */
namespace BrideVik.ImportExport
{
    public interface ICustomImportExportOptionsPanel
    {
        object GetCustomOptions();
    }
}
