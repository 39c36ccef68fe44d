/*
 * Kinds of close button for task execution: continue, close or cancel.
 */
namespace BrideVik.TaskExecution
{
    public enum CloseButtonType
    {
        Continue,
        Close,
        Cancel
    }
}
