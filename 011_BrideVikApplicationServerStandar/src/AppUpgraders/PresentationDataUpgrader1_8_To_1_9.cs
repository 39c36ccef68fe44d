/*
 * Sets RelativeWidthInPercentage to 50 on the status text description of each status display
 * element in every view where that width is still 0. It walks views, status display panels and
 * their elements, and skips any null collection or missing status text description.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// Upgrades the default status display text RelativeWidthInPercentage
    /// </summary>
    public class PresentationDataUpgrader1_8_To_1_9 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_8_To_1_9() :
            base(new Version(1, 9, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            // With a null Views list, nothing is changed.
            if (data.Views != null)
            {
                foreach (ViewDescription viewDescription in data.Views)
                {
                    if (viewDescription.StatusDisplayPanels != null)
                    {
                        foreach (StatusDisplayPanelDescription panelDescription in viewDescription.StatusDisplayPanels)
                        {
                            if (panelDescription.StatusDisplayElements != null)
                            {
                                foreach (StatusDisplayElementDescription elementDescription in panelDescription.StatusDisplayElements)
                                {
                                    // Default value is 0 for every description. Modify it only if it is zero. We don't know if it has been modified if it is 50.
                                    if (elementDescription.StatusTextDescription != null)
                                    {
                                        // Only an exact 0 is changed: 0 becomes 50, while 30 or 50
                                        // stays as it is. Running the step again therefore has no
                                        // further effect.
                                        if (elementDescription.StatusTextDescription.RelativeWidthInPercentage == 0)
                                        {
                                            elementDescription.StatusTextDescription.RelativeWidthInPercentage = 50;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
