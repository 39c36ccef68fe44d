/*
 * Acknowledge modes of a message, from not acknowledgeable through single, multiple, user,
 * commented, automatic, and ContextPlus.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum MessageAcknowledgeType
    {
        NotAcknowledgeable,
        SingleAck,
        MultiAck,
        AcknowledgeableUser,
        AcknowledgeableUserWithComment,
        AutoAcknowledged,
        ContextPlus
    }
}
