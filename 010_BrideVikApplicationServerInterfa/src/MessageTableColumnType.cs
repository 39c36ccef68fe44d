/*
 * Columns a message table can show, from time stamp and number to context and extra details.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum MessageTableColumnType
    {
        TimeStamp,
        MessageNumber,
        Message,
        MessageClass,
        MessageGroup,
        MessageState,
        AcknowledgeState,
        AcknowledgedBy,
        Priority,
        Context,
        ExtraDetails
    }
}
