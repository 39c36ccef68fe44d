/*
 * View events a trigger can react to; only OnShow exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TriggerViewEventType
    {
        OnShow
    }
}
