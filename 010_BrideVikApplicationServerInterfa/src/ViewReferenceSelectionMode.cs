/*
 * View reference selection modes; only ReturnToPreviousView exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ViewReferenceSelectionMode
    {
        ReturnToPreviousView
    }
}
