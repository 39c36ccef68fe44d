/*
 * Result of a task execution: none, error or succeeded.
 */
namespace BrideVik.TaskExecution
{
    public enum TaskExecutionResultType
    {
        None,
        Error,
        Succeeded
    }
}
