/*
 * Tells whether an import/export dialog is importing or exporting.
 */
namespace BrideVik.ImportExport
{
    public enum ImportExportMode
    {
        Import,
        Export
    }
}
