/*
 * Trigger kinds: data point, periodical, application, or view event.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TriggerType
    {
        DataPoint,
        Periodical,
        Application,
        ViewEvent
    }
}
