/*
 * Data table modification kinds with the explicit values 0, 1 and 3, so no member has the value 2.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum DataTableModificationType
    {
        Reset = 0,
        NothingChanged = 1,
        AddendumOnly = 3
    }
}
