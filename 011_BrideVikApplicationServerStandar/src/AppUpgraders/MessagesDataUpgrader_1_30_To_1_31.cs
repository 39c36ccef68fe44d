/*
 * Numbers messages 1, 2, 3 and so on in list order, overwriting any existing MessageId, and sets
 * each message's push notification log events to Acknowledged; null data or a null list is left
 * alone.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public class MessagesDataUpgrader_1_30_To_1_31 : MessagesDataUpgraderStep
    {
        public MessagesDataUpgrader_1_30_To_1_31()
            : base(new Version(1, 31, 0, 0))
        {
        }

        public override void Execute(MessagesData data)
        {
            if (data?.Messages != null)
            {
                int messageId = 0;
                foreach (var messageData in data.Messages)
                {
                    messageData.PushNotificationLogEvents = MessageLogEvents.Acknowledged;
                    messageId++;
                    messageData.MessageId = messageId;
                }
            }
        }
    }
}
