/*
 * Where imported or exported data lives: the clipboard or a text file.
 */
namespace BrideVik.ImportExport
{
    public enum ImportExportStorageType
    {
        Clipboard,
        TextFile
    }
}
