/*
 * Bit flags; combine them, e.g. Arrived | Gone equals 5.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    [System.Flags]
    public enum MessageLogEvents
    {
        None = 0,
        Arrived = 1,
        Acknowledged = 2,
        Gone = 4
    }
}
