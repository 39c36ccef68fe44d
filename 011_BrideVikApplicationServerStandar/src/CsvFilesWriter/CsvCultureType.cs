/*
 * Chooses local or invariant culture formatting for CSV output.
 */
namespace BrideVik.ApplicationServer.Standard.CsvFilesWriter
{
    public enum CsvCultureType
    {
        Local,
        Invariant
    }
}
