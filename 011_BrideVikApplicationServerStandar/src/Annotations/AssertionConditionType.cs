/*
 * Conditions that an assertion annotation can state about a value.
 */
namespace BrideVik.ApplicationServer.Standard.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE, // Resharper disable InconsistentNaming
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL,
    }
}
