/*
 * Whether a message event raised or cleared a message.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public enum MessageEventType
    {
        Raised,
        Cleared,
    }
}
