/*
 * Trigger actions: set a data point or run a script.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TriggerActionType
    {
        SetDataPoint,
        Script
    }
}
