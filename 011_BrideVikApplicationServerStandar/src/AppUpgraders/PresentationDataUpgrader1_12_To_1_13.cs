/*
 * Moves presentation data from the older layout to the grid layout and the unified status display
 * model. For each view it copies the row and column settings of status button panels and buttons
 * into the Grid properties. It gives each status display element an image description with mode
 * None and converts status image label elements into status display elements, merged by position.
 * It rebuilds each message list panel as one or two status display columns. Message list highlight
 * appearances are pulled out of the panel's appearance list, stripped of dynamic colors by the two
 * RemoveDynamicColors overloads, and reattached to those columns.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrideVik.ApplicationServer.Interfaces;

    public class PresentationDataUpgrader1_12_To_1_13 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_12_To_1_13() : base(new Version(1, 13, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                // iterate through all views
                foreach (var view in data.Views)
                {
                    // iterate through all button panels
                    if (view.StatusButtonPanels != null)
                    {
                        foreach (var panel in view.StatusButtonPanels)
                        {
                            // Every status button panel becomes a grid layout, and its grid size
                            // is copied one to one from the old counts. For example, ColumnCount 3
                            // and RowCount 2 give a grid 3 columns wide and 2 rows high.
                            panel.LayoutPanelType = LayoutPanelType.GridLayout;
                            panel.GridColumnCount = panel.ColumnCount;
                            panel.GridRowCount = panel.RowCount;

                            if (panel.StatusButtonElements != null)
                            {
                                // iterate through all buttons
                                foreach (var button in panel.StatusButtonElements)
                                {
                                    // Each button keeps its old cell: column, row and column width
                                    // are copied unchanged into the grid properties.
                                    button.GridColumnIndex = button.ColumnIndex;
                                    button.GridRowIndex = button.RowIndex;
                                    button.GridColumnWidth = button.ColumnWidth;
                                }
                            }
                        }
                    }

                    // add image description for status display elements with default image mode
                    if (view.StatusDisplayPanels != null)
                    {

                        // iterate through all display panels
                        foreach (var panel in view.StatusDisplayPanels)
                        {

                            // add image description for all status display elements
                            if (panel.StatusDisplayElements != null)
                            {
                                foreach (var element in panel.StatusDisplayElements)
                                {

                                    // Overwrites any image description the element already had
                                    // with mode None. This runs before the image label conversion,
                                    // so only elements that were already display elements get it,
                                    // and converted labels added below keep their own.
                                    element.ImageDescription = new StatusImageLabelImageDescription()
                                    {
                                        ImageMode = StatusImageLabelImageMode.None
                                    };
                                }
                            }

                            // convert status image labels to status display elements
                            List<StatusDisplayElementDescription> statusImageLabelElementsAsStatusDisplayElements = new List<StatusDisplayElementDescription>();

                            if (panel.StatusImageLabelElements != null)
                            {
                                // Each image label becomes a display element with the same Id,
                                // position, appearances, text, visibility and image, plus an Empty
                                // status color and the ImageLabel display type.
                                foreach (StatusImageLabelElementDescription element in panel.StatusImageLabelElements)
                                {
                                    StatusDisplayElementDescription statusDisplayElement = new StatusDisplayElementDescription()
                                    {
                                        Id = element.Id,
                                        PositionIndex = element.PositionIndex,
                                        ItemAppearances = element.ItemAppearances,
                                        TextDescription = element.TextDescription,
                                        StatusColorDescription = new ColorDescription()
                                        {
                                            ColorMode = ColorMode.Empty
                                        },
                                        StatusTextDescription = new StatusDisplayTextDescription()
                                        {
                                            DisplayType = StatusElementDisplayType.ImageLabel
                                        },
                                        VisibilityDescription = element.VisibilityDescription,
                                        ImageDescription = element.ImageDescription
                                    };

                                    // A label without an image description gets one with mode
                                    // None, so every converted element ends up with a non-null
                                    // ImageDescription.
                                    if (statusDisplayElement.ImageDescription == null)
                                    {
                                        statusDisplayElement.ImageDescription = new StatusImageLabelImageDescription()
                                        {
                                            ImageMode = StatusImageLabelImageMode.None
                                        };
                                    }

                                    statusImageLabelElementsAsStatusDisplayElements.Add(statusDisplayElement);
                                }
                            }

                            // add converted image label elements to the display elements
                            if (statusImageLabelElementsAsStatusDisplayElements.Count > 0)
                            {
                                // The panel's element lists are only rebuilt when at least one
                                // label was converted. If StatusImageLabelElements is null or
                                // empty, both collections stay as they are.
                                List<StatusDisplayElementDescription> statusDisplayElements = new List<StatusDisplayElementDescription>();

                                if (panel.StatusDisplayElements != null)
                                {
                                    statusDisplayElements.AddRange(panel.StatusDisplayElements);
                                }

                                // Converted labels are appended after the existing display
                                // elements before sorting. Because OrderBy is a stable sort, equal
                                // positions keep this order: existing elements at 0 and 2 plus a
                                // label at 2 become 0, 2 (existing), 2 (label). The label
                                // collection is then replaced by an empty array rather than null.
                                statusDisplayElements.AddRange(statusImageLabelElementsAsStatusDisplayElements);

                                // order elements by element position index
                                panel.StatusDisplayElements = statusDisplayElements.OrderBy(a => a.PositionIndex).ToArray();

                                // clear status image label elements
                                panel.StatusImageLabelElements = new StatusImageLabelElementDescription[] { };
                            }
                        }
                    }

                    // migrate message list to uniform configuration
                    if (view.MessageListPanels != null)
                    {
                        // iterate through all message list panels
                        foreach (var panel in view.MessageListPanels)
                        {
                            // migrate datapoint to panel level
                            panel.DataPoint = panel.MessageList.DataPoint;

                            // remove old entry highlight appearances and extract them for later re-integration
                            ItemAppearanceDescription singleEntryHighlightAppearance = null;
                            ItemAppearanceDescription multipleEntryHighlightAppearance = null;

                            // With a null ItemAppearances, both highlight variables stay null and
                            // a fresh appearance is created below for the message column.
                            if (panel.ItemAppearances != null)
                            {
                                // Only the first appearance of each highlight type is taken out;
                                // further entries of the same type remain in the panel's list.
                                singleEntryHighlightAppearance = panel.ItemAppearances.FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.SingleAlarmHighlight);
                                multipleEntryHighlightAppearance = panel.ItemAppearances.FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.MultipleAlarmHighlight);

                                // The highlights are removed from a new list built from the
                                // panel's array, and that list then replaces the array.
                                List<ItemAppearanceDescription> appearanceDescriptions = new List<ItemAppearanceDescription>(panel.ItemAppearances);

                                if (singleEntryHighlightAppearance != null)
                                {
                                    // Remove drops the first list entry equal to the found
                                    // appearance. Its dynamic colors are then emptied in place,
                                    // because this same appearance object is attached to a status
                                    // display column below.
                                    appearanceDescriptions.Remove(singleEntryHighlightAppearance);

                                    // remove dynamic colors to migrate
                                    RemoveDynamicColors(singleEntryHighlightAppearance);
                                }

                                if (multipleEntryHighlightAppearance != null)
                                {
                                    appearanceDescriptions.Remove(multipleEntryHighlightAppearance);

                                    // remove dynamic colors to migrate
                                    RemoveDynamicColors(multipleEntryHighlightAppearance);
                                }

                                // reconfigure appearance collection
                                panel.ItemAppearances = appearanceDescriptions.ToArray();
                            }

                            // The message column always receives an appearance: the extracted
                            // single-entry highlight if one was found, otherwise a new empty one.
                            // Either way, it is made bold and its type is set to
                            // MultipleAlarmHighlight before it is attached.
                            if (singleEntryHighlightAppearance == null)
                            {
                                singleEntryHighlightAppearance = new ItemAppearanceDescription();
                            }

                            // configure visible text in default message style
                            singleEntryHighlightAppearance.FontStyleType = FontStyleType.Bold;
                            singleEntryHighlightAppearance.ItemAppearanceType = ItemAppearanceType.MultipleAlarmHighlight;

                            // configure status display elements to message columns
                            List<StatusDisplayElementDescription> statusDisplayElementDescriptions = new List<StatusDisplayElementDescription>();

                            // configure message status element
                            StatusDisplayElementDescription messageStatusDisplayElementDescription = new StatusDisplayElementDescription()
                            {
                                PositionIndex = 0,
                                Id = "StatusElement_1",

                                // no text graphics setup
                                StatusColorDescription = new ColorDescription() { ColorMode = ColorMode.Empty },
                                // plain text display
                                TextDescription = new StatusImageLabelTextDescription() { TextMode = StatusImageLabelTextMode.None },
                                ImageDescription = new StatusImageLabelImageDescription() { ImageMode = StatusImageLabelImageMode.None },
                                StatusTextDescription = new StatusDisplayTextDescription()
                                {
                                    DisplayType = panel.MessageList.IsStatusTextTypeUsed ? StatusElementDisplayType.DataPoint : StatusElementDisplayType.TextMode,
                                    DataPoint = "0",
                                    StatusTextType = panel.MessageList.StatusTextType
                                },
                                VisibilityDescription = new VisibilityDescription()
                            };

                            // The message column uses data point "0", and its display type is
                            // DataPoint when the message list uses status text types and TextMode
                            // otherwise. It carries only the highlight appearance prepared above;
                            // no other panel appearances are copied to it.
                            messageStatusDisplayElementDescription.ItemAppearances = (new[] { singleEntryHighlightAppearance });

                            // After the optional detail column, this list replaces the panel's
                            // StatusDisplayElements outright. A panel therefore ends with one
                            // column, or two when detail entries are used.
                            statusDisplayElementDescriptions.Add(messageStatusDisplayElementDescription);

                            // The detail column is added only when detail entries are used, and it
                            // uses position 1, so it follows the message column.
                            if (panel.MessageList.IsDetailEntryUsed)
                            {
                                // configure detail status element
                                StatusDisplayElementDescription detailStatusDisplayElementDescription = new StatusDisplayElementDescription()
                                {
                                    PositionIndex = 1,
                                    Id = "StatusElement_2",
                                    // no text graphics setup
                                    StatusColorDescription = new ColorDescription() { ColorMode = ColorMode.Empty },
                                    TextDescription = new StatusImageLabelTextDescription() { TextMode = StatusImageLabelTextMode.None },
                                    ImageDescription = new StatusImageLabelImageDescription() { ImageMode = StatusImageLabelImageMode.None },
                                    StatusTextDescription = new StatusDisplayTextDescription()
                                    {
                                        DisplayType = panel.MessageList.IsStatusTextTypeUsed ? StatusElementDisplayType.DataPoint : StatusElementDisplayType.TextMode,
                                        DataPoint = "1",
                                        StatusTextType = panel.MessageList.StatusTextType
                                    },
                                    VisibilityDescription = new VisibilityDescription()
                                };

                                // The detail column reuses the extracted multiple-entry highlight,
                                // whose dynamic colors were already emptied. When none was found,
                                // it gets an empty array instead of null.
                                if (multipleEntryHighlightAppearance != null)
                                {
                                    detailStatusDisplayElementDescription.ItemAppearances = (new[] { multipleEntryHighlightAppearance });
                                }
                                else
                                {
                                    detailStatusDisplayElementDescription.ItemAppearances = (new ItemAppearanceDescription[] { });
                                }

                                statusDisplayElementDescriptions.Add(detailStatusDisplayElementDescription);
                            }

                            // assign the status display elements to the status element collection
                            panel.StatusDisplayElements = statusDisplayElementDescriptions.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the color reset to the foreground, background and border colors of an
        /// appearance; a null appearance or a null color slot is skipped.
        /// </summary>
        private void RemoveDynamicColors(ItemAppearanceDescription description)
        {
            if (description != null)
            {
                if (description.ForegroundColor != null)
                {
                    RemoveDynamicColors(description.ForegroundColor);
                }
                if (description.BackgroundColor != null)
                {
                    RemoveDynamicColors(description.BackgroundColor);
                }
                if (description.BorderColor != null)
                {
                    RemoveDynamicColors(description.BorderColor);
                }
            }
        }

        /// <summary>
        /// Only Dynamic colors are reset: the mode becomes Empty and the data point is cleared.
        /// Other modes, and fields such as Color and ColorType, are left as they were.
        /// </summary>
        private void RemoveDynamicColors(ColorAppearanceDescription color)
        {
            if (color != null && color.Mode == ColorAppearanceMode.Dynamic)
            {
                color.Mode = ColorAppearanceMode.Empty;
                color.DataPoint = null;
            }
        }
    }
}
