/*
 * The three-way outcome that each state listener folds its own state into.
 */
namespace BrideVik.ApplicationServer.UI
{
    public enum ServerBaseState
    {
        Processing,
        Succeeded,
        Failed
    }
}
