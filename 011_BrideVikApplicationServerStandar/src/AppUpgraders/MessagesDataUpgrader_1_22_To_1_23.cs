/*
 * Moves each message's single data point reference into the field its text mode now uses. In
 * StatusText mode it becomes StatusTextDataPoint; in DataPointText mode it becomes the one entry
 * of TextParameters, together with the format. In both cases DataPoint is cleared. Other modes,
 * such as the TextId mode set by the 1.19 step, are left as they are.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public class MessagesDataUpgrader_1_22_To_1_23 : MessagesDataUpgraderStep
    {
        public MessagesDataUpgrader_1_22_To_1_23()
            : base(new Version(1, 23, 0, 0))
        {
        }

        public override void Execute(MessagesData data)
        {
            if (data?.Messages != null)
            {
                foreach (var messageData in data.Messages)
                {
                    this.UpgradeTextDescription(messageData.TextDescription);
                }
            }
        }

        private void UpgradeTextDescription(StatusImageLabelTextDescription textDescription)
        {
            if (textDescription == null)
            {
                return;
            }

            if (textDescription.TextMode == StatusImageLabelTextMode.StatusText)
            {
                // TextDataPoint -> StatusTextDataPoint
                textDescription.StatusTextDataPoint = textDescription.DataPoint;
                textDescription.DataPoint = null;
            }

            if (textDescription.TextMode == StatusImageLabelTextMode.DataPointText)
            {
                // DataPointText -> TextParameters
                var parameterDescription = new DataPointParameterDescription
                                           {
                                               DataPoint = textDescription.DataPoint,
                                               Format = textDescription.Format
                                           };
                // Any earlier TextParameters are replaced; Format itself also stays on the
                // description.
                textDescription.TextParameters = new[] { parameterDescription };
                textDescription.DataPoint = null;
            }
        }
    }
}
