/*
 * Condition kinds: permanent, any value change, six comparisons, two range checks and a bit test.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ConditionType
    {
        Permanent,
        AnyValueChange,
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        InRange,
        OutOfRange,
        BitSet
    }
}
