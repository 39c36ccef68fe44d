/*
 * Brings the status display, status button, status control and message list panels of every view
 * up to the 1.6 model. Panels get a text description derived from their display name id and reset
 * visibility settings. Elements have their existing visibility converted into an Equal condition
 * against the old visible value. Execute walks views, panel collections and elements, skipping any
 * null collection. UpgradePanel does the panel-level work and UpgradeVisibility the element-level
 * conversion.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// This class upgrades the default <see cref="VisibilityDescription"/>
    /// and <see cref="StatusImageLabelTextDescription"/>
    /// for status panels, status controls and message list panels.
    /// </summary>
    public class PresentationDataUpgrader1_5_To_1_6 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_5_To_1_6() :
            base(new Version(1, 6, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                // With a null Views list, Execute returns without changing anything.
                foreach (ViewDescription viewDescription in data.Views)
                {
                    if (viewDescription.StatusDisplayPanels != null)
                    {
                        foreach (StatusDisplayPanelDescription panelDescription in viewDescription.StatusDisplayPanels)
                        {
                            // upgrade the status panel visibility and text properties
                            UpgradePanel(panelDescription);

                            // Status display elements get both a new text description and a
                            // visibility conversion. Their TextMode is always PresentationText,
                            // even when DisplayNameId is empty, unlike panels in UpgradePanel.
                            if (panelDescription.StatusDisplayElements != null)
                            {
                                foreach (StatusDisplayElementDescription elementDescription in panelDescription.StatusDisplayElements)
                                {
                                    // Upgrade the text is special case which wasn't handled in regular upgrade
                                    // because of the weird calculation %)
                                    elementDescription.TextDescription = new StatusImageLabelTextDescription
                                    {
                                        TextMode = StatusImageLabelTextMode.PresentationText,
                                        TextId = elementDescription.DisplayNameId
                                    };

                                    // upgrade the element visibility in the same way than panel visibilities
                                    UpgradeVisibility(elementDescription.VisibilityDescription);
                                }
                            }

                            // Image label elements only have their visibility converted; their
                            // text settings are left unchanged.
                            if (panelDescription.StatusImageLabelElements != null)
                            {
                                foreach (var elementDescription in panelDescription.StatusImageLabelElements)
                                {
                                    UpgradeVisibility(elementDescription.VisibilityDescription);
                                }
                            }
                        }
                    }

                    if (viewDescription.StatusButtonPanels != null)
                    {
                        foreach (StatusButtonPanelDescription panelDescription in viewDescription.StatusButtonPanels)
                        {
                            // Button panels get the same panel-level text and visibility reset as
                            // the other panel kinds, while their button elements only have
                            // visibility converted.
                            UpgradePanel(panelDescription);

                            if (panelDescription.StatusButtonElements != null)
                            {
                                foreach (var elementDescription in panelDescription.StatusButtonElements)
                                {
                                    UpgradeVisibility(elementDescription.VisibilityDescription);
                                }
                            }
                        }
                    }

                    if (viewDescription.StatusControlPanels != null)
                    {
                        foreach (StatusControlPanelDescription controlDescription in viewDescription.StatusControlPanels)
                            // upgrade the status control panel visibility and text properties
                        {
                            // Control elements are handled like status display elements:
                            // visibility is converted, and text is set to PresentationText with
                            // the element's display name id regardless of whether that id is
                            // empty.
                            UpgradePanel(controlDescription);

                            if (controlDescription.StatusControlElements != null)
                            {
                                foreach (StatusControlElementDescription controlElementDescription in controlDescription.StatusControlElements)
                                {
                                    UpgradeVisibility(controlElementDescription.VisibilityDescription);

                                    // Upgrade the text is special case which wasn't handled in regular upgrade
                                    // because of the weird text calculation %)
                                    controlElementDescription.TextDescription = new StatusImageLabelTextDescription
                                    {
                                        TextMode = StatusImageLabelTextMode.PresentationText,
                                        TextId = controlElementDescription.DisplayNameId
                                    };
                                }
                            }
                        }
                    }

                    if (viewDescription.MessageListPanels != null)
                    {
                        foreach (MessageListPanelDescription messageListPanelDescription in viewDescription.MessageListPanels)
                        {
                            // Message list panels only receive the panel-level text and visibility
                            // reset; nothing inside them is changed.
                            UpgradePanel(messageListPanelDescription);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upgrades all the moving element visibilities in the same way than panel visibilities.
        /// </summary>
        private void UpgradeVisibility(VisibilityDescription visibilityDescription)
        {
            // A null description stays null here; no new visibility description is created for the
            // element.
            if (visibilityDescription != null)
            {
                visibilityDescription.Condition = ConditionType.Equal;
                // For example, a description whose IsVisibleValue was 1 ends up with Condition
                // Equal and Parameter1 1, so the condition compares against that same value.
                visibilityDescription.Parameter1 = visibilityDescription.IsVisibleValue;
            }
        }

        /// <summary>
        /// Upgrades the basic panel visibilities which aren't moving.
        /// </summary>
        /// <param name="description">Panel description to upgrade.</param>
        private void UpgradePanel(PanelBaseDescription description)
        {
            // TextMode is None when DisplayNameId is null or empty and PresentationText otherwise,
            // while TextId is copied in both cases.
            description.TextDescription = new StatusImageLabelTextDescription
            {
                TextMode = string.IsNullOrEmpty(description.DisplayNameId) ? StatusImageLabelTextMode.None : StatusImageLabelTextMode.PresentationText,
                TextId = description.DisplayNameId
            };

            // Panel visibility is replaced with a new default description, discarding any earlier
            // settings. The same is done for each of the panel's view references.
            description.VisibilityDescription = new VisibilityDescription();

            if (description.ViewReferences != null)
            {
                foreach (ViewReferenceDescription viewRef in description.ViewReferences)
                {
                    viewRef.VisibilityDescription = new VisibilityDescription();
                }
            }
        }
    }
}
