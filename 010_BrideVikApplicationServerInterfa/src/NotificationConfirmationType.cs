/*
 * Notification confirmation kinds; the single member is Received.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum NotificationConfirmationType
    {
        Received
    }
}
