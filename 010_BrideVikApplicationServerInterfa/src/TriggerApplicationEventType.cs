/*
 * Application events a trigger can react to: Startup or Shutdown.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TriggerApplicationEventType
    {
        Startup,
        Shutdown
    }
}
