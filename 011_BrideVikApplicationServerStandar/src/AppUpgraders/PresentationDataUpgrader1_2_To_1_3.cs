/*
 * Upgrades presentation data to version 1.3. It walks every status button in every status button
 * panel of every view and builds the newer text and image descriptions from the button's flat
 * properties. Null arrays at any level are skipped.
 */
using System;

using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_2_To_1_3 : PresentationDataUpgraderStep
    {

        public PresentationDataUpgrader1_2_To_1_3() : base(new Version(1, 3, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                foreach (var v in data.Views)
                {
                    if (v.StatusButtonPanels != null)
                    {
                        foreach (var statusButtonPanel in v.StatusButtonPanels)
                        {
                            if (statusButtonPanel.StatusButtonElements != null)
                            {
                                foreach (var button in statusButtonPanel.StatusButtonElements)
                                {
                                    UpgradeTextModeAndImageMode(button);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces both descriptions outright. The text mode is TextId only when DisplayNameId is
        /// non-empty, otherwise None, and the id is copied either way. The image mode is Static
        /// only when StaticImageId is non-empty, otherwise None. ImagePosition is carried over
        /// unchanged.
        /// </summary>
        private void UpgradeTextModeAndImageMode(StatusButtonElementDescription button)
        {
            button.TextDescription = new StatusImageLabelTextDescription
            {
                TextMode = string.IsNullOrEmpty(button.DisplayNameId) ? StatusImageLabelTextMode.None : StatusImageLabelTextMode.TextId,
                TextId = button.DisplayNameId,
            };

            button.ImageDescription = new StatusImageLabelImageDescription
            {
                ImagePosition = button.ImagePosition,
                StaticImageId = button.StaticImageId,
                ImageMode = string.IsNullOrEmpty(button.StaticImageId) ? StatusImageLabelImageMode.None : StatusImageLabelImageMode.Static,
            };
        }
    }
}
