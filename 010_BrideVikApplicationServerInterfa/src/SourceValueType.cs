/*
 * Value types a source may have: unknown, any, double, bool, string.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum SourceValueType
    {
        Unknown,
        Any,
        Double,
        Bool,
        String
    }
}
