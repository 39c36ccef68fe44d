/*
 * Table button content kinds; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TableButtonContentType
    {
        Default
    }
}
