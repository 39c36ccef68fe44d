/*
 * Lets a client be handed the TaskExecutionDialog it works with.
 */
namespace BrideVik.TaskExecution
{
    public interface ITaskExecutionDialogClient
    {
        void SetDialog(TaskExecutionDialog dialog);
    }
}
