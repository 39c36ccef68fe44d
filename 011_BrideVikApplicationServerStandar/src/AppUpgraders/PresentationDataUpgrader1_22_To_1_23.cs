/*
 * Walks every message list, status control and chart panel of every view and rewrites its text
 * descriptions: the panel's own and those of its elements. Element text descriptions are found by
 * reflection, reading named collection properties and then each item's TextDescription property.
 * In status text mode, DataPoint moves to StatusTextDataPoint. In data point text mode, DataPoint
 * and Format become a single text parameter. DataPoint is cleared in both modes, and other text
 * modes are left as they are.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_22_To_1_23 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_22_To_1_23()
            : base(new Version(1, 23, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                foreach (var view in data.Views)
                {
                    var panels = GetAllPanelsOfView(view);
                    if (panels != null)
                    {
                        foreach (var panel in panels)
                        {
                            // The panel's own text description is upgraded first, and null ones
                            // are skipped inside UpgradeTextDescription.
                            UpgradeTextDescription(panel.TextDescription);

                            foreach (var elementTextDescription in GetAllTextDescriptionsOfPanelElements(panel))
                            {
                                UpgradeTextDescription(elementTextDescription);
                            }
                        }
                    }
                }
            }
        }

        private List<PanelBaseDescription> GetAllPanelsOfView(ViewDescription view)
        {
            var panels = new List<PanelBaseDescription>();

            if (view.MessageListPanels != null)
            {
                panels.AddRange(view.MessageListPanels);
            }

            if (view.StatusControlPanels != null)
            {
                panels.AddRange(view.StatusControlPanels);
            }

            if (view.ChartPanels != null)
            {
                panels.AddRange(view.ChartPanels);
            }

            return panels;
        }

        /// <summary>
        /// The as-casts pick which collection names apply; each name must be a public property of
        /// the concrete panel type whose items each have a TextDescription property.
        /// </summary>
        private List<StatusImageLabelTextDescription> GetAllTextDescriptionsOfPanelElements(PanelBaseDescription panel)
        {
            var elementTextDescriptions = new List<StatusImageLabelTextDescription>();

            var statusControlPanel = panel as StatusControlPanelDescription;
            if (statusControlPanel != null)
            {
                AddTextDescriptions(statusControlPanel, "StatusControlElements", elementTextDescriptions);
                AddTextDescriptions(statusControlPanel, "StatusDisplayElements", elementTextDescriptions);
                AddTextDescriptions(statusControlPanel, "StatusButtonElements", elementTextDescriptions);
                AddTextDescriptions(statusControlPanel, "StatusHyperlinkElements", elementTextDescriptions);
                // ViewReferences is read for all three panel types.
                AddTextDescriptions(statusControlPanel, "ViewReferences", elementTextDescriptions);
            }

            var messageListPanel = panel as MessageListPanelDescription;
            if (messageListPanel != null)
            {
                AddTextDescriptions(messageListPanel, "StatusDisplayElements", elementTextDescriptions);
                AddTextDescriptions(messageListPanel, "ViewReferences", elementTextDescriptions);
            }

            var chartPanel = panel as ChartPanelDescription;
            if (chartPanel != null)
            {
                AddTextDescriptions(chartPanel, "ChartSeries", elementTextDescriptions);
                AddTextDescriptions(chartPanel, "ViewReferences", elementTextDescriptions);
            }

            return elementTextDescriptions;
        }

        /// <summary>
        /// Reading the collection by reflection lets one routine serve several element types; a
        /// null collection or a null TextDescription contributes nothing, so two
        /// StatusButtonElements with one lacking text add one description.
        /// </summary>
        private void AddTextDescriptions(object description, string collectionPropertyName, List<StatusImageLabelTextDescription> elementTextDescriptions)
        {
            if (description == null)
            {
                return;
            }

            var elements = (System.Collections.IEnumerable)description.GetType().GetProperty(collectionPropertyName).GetValue(description);
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    // The value is cast, so each element's TextDescription must be a
                    // StatusImageLabelTextDescription or null.
                    var textDescription = (StatusImageLabelTextDescription)element.GetType().GetProperty("TextDescription").GetValue(element);
                    if (textDescription != null)
                    {
                        elementTextDescriptions.Add(textDescription);
                    }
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
                // DataPoint is copied before it is cleared; swapping these two lines would lose
                // the value.
                textDescription.StatusTextDataPoint = textDescription.DataPoint;
                textDescription.DataPoint = null;
            }

            // TextMode is not changed above, so at most one of the two branches runs for a
            // description.
            if (textDescription.TextMode == StatusImageLabelTextMode.DataPointText)
            {
                // Single data point text now uses the static text with a parameter
                textDescription.TextParameters = new[]
                {
                    new DataPointParameterDescription
                    {
                        DataPoint = textDescription.DataPoint,
                        Format = textDescription.Format
                    }
                };
                // After this the parameter alone holds the data point, while Format is copied and
                // also stays on the description.
                textDescription.DataPoint = null;
            }
        }
    }
}
