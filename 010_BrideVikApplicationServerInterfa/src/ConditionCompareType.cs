/*
 * Selects whether a condition compares its values as numbers or as text.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ConditionCompareType
    {
        Numeric,
        Text
    }
}
