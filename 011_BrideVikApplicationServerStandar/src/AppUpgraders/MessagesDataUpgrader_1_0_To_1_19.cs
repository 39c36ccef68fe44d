/*
 * Gives every message a text description in TextId mode that points at the message's own TextId,
 * replacing any description it already had. Null data or a null message list leaves everything
 * unchanged.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public class MessagesDataUpgrader_1_0_To_1_19 : MessagesDataUpgraderStep
    {
        public MessagesDataUpgrader_1_0_To_1_19()
            : base(new Version(1, 19, 0, 0))
        {
        }

        public override void Execute(MessagesData data)
        {
            if (data?.Messages != null)
            {
                foreach (var messageData in data.Messages)
                {
                    messageData.TextDescription = new StatusImageLabelTextDescription()
                                                  {
                                                      TextId = messageData.TextId,
                                                      TextMode = StatusImageLabelTextMode.TextId
                                                  };
                }
            }
        }
    }
}
