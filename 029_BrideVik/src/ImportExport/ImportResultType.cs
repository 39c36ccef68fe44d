/*
 * Outcomes of an import: success, one of several error kinds, or a free-text detailed description.
 */
namespace BrideVik.ImportExport
{
    public enum ImportResultType
    {
        Succeeded,
        InvalidNumberOfColumns,
        SourceReadError,
        CellTypeError,
        InvalidDataError,
        UnknownError,
        SourceIsEmptyError,
        DetailedErrorDescription
    }
}
