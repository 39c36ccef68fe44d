/*
 * Message log events: arrival, acknowledgement, and departure.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public enum MessageLogEventType
    {
        Arrived,
        Acknowledged,
        Gone,
    }
}
