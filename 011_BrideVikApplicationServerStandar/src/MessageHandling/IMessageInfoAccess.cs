/*
 * Looks up a message's class and group ids; either one may come back null.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public interface IMessageInfoAccess
    {
        void GetMessageInfo(long messageId, out long? messageClassId, out long? messageGroupId);
    }
}
