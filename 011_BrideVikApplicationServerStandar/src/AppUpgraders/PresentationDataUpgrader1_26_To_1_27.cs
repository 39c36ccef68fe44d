/*
 * Upgrades a PresentationData document in place from 1.26 to 1.27 through a fixed sequence of
 * private steps that Execute runs. The early steps read each view's per-type panel arrays
 * (ChartPanels, StatusControlPanels, MessageListPanels). They copy navigation-area colors into
 * value-textbox appearances, set the selection mode of view references, and gather panel children
 * into LayoutElements. UpgradeViewElements then moves every panel into the view's ViewElements and
 * nulls those arrays, so the later steps read panels from ViewElements instead. Those later steps
 * set flow indexes, shrink fixed sizes by outer margins, wrap chart and message-list panels that
 * have view references in new flow-layout panels, and reset view margins and scroll bars. Arrays
 * are replaced rather than resized, through AddArrayElement and RemoveArrayElement, whose results
 * callers assign back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrideVik.App;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.AppUpgraders.Upgrade_1_27;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_26_To_1_27 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_26_To_1_27()
            :base(new Version(1,27,0,0))
        {
        }

        public override void Execute(PresentationData data)
        {
            // Runs first, on the document-wide DefaultItemAppearances and before
            // UpgradeAppearanceTemplates adds any missing defaults; if no NavigationArea default
            // exists yet, nothing is copied.
            UpgradeApplicationPropertiesObjectViewLinkDefault(data);

            // GetAllViewReferences reads the per-type panel arrays, so this loop must run before
            // UpgradeViewElements nulls them.
            foreach (var viewRef in GetAllViewReferences(data))
            {
                UpgradeViewLinkObject(viewRef);

                // Applied to every collected reference, whatever mode it had before.
                viewRef.SelectionMode = ViewReferenceSelectionMode.ReturnToPreviousView;
            }

            UpgradeAppearanceTemplates(data);
            // Also relies on GetAllPanels, so it has to precede UpgradeViewElements; for status
            // control panels it moves ViewReferences into LayoutElements and sets that property to
            // null.
            UpgradeLayoutElements(data);
            UpgradeViewElements(data);
            // Flow indexes and extents are set while every panel is still a view element, before
            // panels with view references move into new flow panels.
            UpgradeFlowIndex(data);
            UpgradeImages(data);
            // Runs before the move, so the new flow panels are not adjusted; margins come from the
            // original panel borders, which the move then hands to the flow panels.
            UpdateAndCorrectExtents(data);
            MoveViewReferencesIntoFlowPanel(data);
            UpdateScrollBars(data);
        }

        /// <summary>
        /// For every chart or message-list panel in a view's ViewElements that has view references,
        /// builds a one-column flow-layout StatusControlPanel that holds the original panel in row
        /// 0 and each view reference in the rows below. The wrapper takes over the panel's border,
        /// text, item appearances and screen group elements. The original panel gets neutral
        /// replacements and leaves ViewElements. Panels without view references stay as they are.
        /// </summary>
        private void MoveViewReferencesIntoFlowPanel(PresentationData data)
        {
            var views = data.Views ?? new ViewDescription[0];
            foreach (var view in views)
            {
                // ToList takes a snapshot, so the loop visits only the panels that existed before
                // any wrapper was added.
                var panels = view.ViewElements.OfType<PanelBaseDescription>().Where(a => a is ChartPanelDescription || a is MessageListPanelDescription)
                    .ToList();

                if(panels.Count == 0)
                {
                    continue;
                }

                foreach (var panel in panels)
                {
                    // Chart panels give each moved view reference 2 extra units of outer margin on
                    // the left and right; message-list panels add nothing.
                    var forcedMargin = 0;
                    if (panel is ChartPanelDescription)
                    {
                        forcedMargin = 2;
                    }

                    if (panel.ViewReferences == null || ! panel.ViewReferences.Any())
                    {
                        continue;
                    }

                    var viewReferences = panel.ViewReferences;

                    // move view references into new flow panel

                    var newPanel = new StatusControlPanelDescription();
                    newPanel.LayoutContainerDescription = new LayoutContainerDescription();
                    newPanel.LayoutContainerDescription.LayoutPanelType = LayoutPanelType.FlowLayout;
                    newPanel.LayoutContainerDescription.RowSpacing = 5;
                    newPanel.LayoutContainerDescription.ColumnCount = 1;
                    // One row for the panel plus one per reference; with 2 references RowCount is
                    // 3 and the row definitions are AutoExpandAll, Auto, Auto.
                    newPanel.LayoutContainerDescription.RowCount = panel.ViewReferences.Length + 1;
                    newPanel.IsButtonInputAlwaysUnlocked = true;
                    newPanel.AreInputValuesSentDirectly = true;
                    
                    newPanel.Id = Guid.NewGuid().ToString();
                    // The wrapper copies the panel's visibility setting, so the whole group shows
                    // and hides under the same rule as the panel did.
                    newPanel.VisibilityDescription = panel.VisibilityDescription;

                    var rowDefinitions = new List<LayoutGridLengthDescription>();
                    rowDefinitions.Add(new LayoutGridLengthDescription
                    {
                        GridUnitType = LayoutGridUnitType.AutoExpandAll,
                        Value = 1
                    });
                    for(int i = 0; i< viewReferences.Length; i++)
                    {
                        rowDefinitions.Add(new LayoutGridLengthDescription
                        {
                            GridUnitType = LayoutGridUnitType.Auto,
                            Value = 1
                        });
                    }
                    newPanel.LayoutContainerDescription.RowDefinitions = rowDefinitions.ToArray();

                    var columnDefinitions = new List<LayoutGridLengthDescription>();
                    columnDefinitions.Add(new LayoutGridLengthDescription
                    {
                        GridUnitType = LayoutGridUnitType.AutoExpandAll,
                        Value = 1
                    });
                    newPanel.LayoutContainerDescription.ColumnDefinitions = columnDefinitions.ToArray();

                    // The flow panel is added to ViewElements and the original panel is taken out
                    // of ViewElements, becoming a layout element of the flow panel.
                    view.ViewElements = AddArrayElement<ILayoutPanelElementDescription>(view.ViewElements, newPanel);
                    // The wrapper is appended at the end of ViewElements rather than at the
                    // original panel's position.
                    view.ViewElements = RemoveArrayElement<ILayoutPanelElementDescription>(view.ViewElements, panel);

                    if( panel is ChartPanelDescription)
                    {
                        // After UpgradeViewElements these arrays are null, and RemoveArrayElement
                        // treats null as empty, so the property ends up as an empty array.
                        view.ChartPanels = RemoveArrayElement<ChartPanelDescription>(view.ChartPanels, panel as ChartPanelDescription);
                    }
                    else
                    {
                        view.MessageListPanels = RemoveArrayElement<MessageListPanelDescription>(view.MessageListPanels, panel as MessageListPanelDescription);
                    }
                    

                    // The visible styling moves to the wrapper; the original panel is left with a
                    // fresh border and no label text, so it is not drawn twice inside the wrapper.
                    newPanel.BorderDescription = panel.BorderDescription;
                    panel.BorderDescription = new BorderDescription();

                    newPanel.TextDescription = panel.TextDescription;
                    panel.TextDescription = new StatusImageLabelTextDescription
                    {
                        TextMode = StatusImageLabelTextMode.None
                    };
                    
                    newPanel.ItemAppearances = panel.ItemAppearances;
                    // Replaces the whole appearance array with a single NavigationArea entry whose
                    // constant color has alpha 0.
                    panel.ItemAppearances = new ItemAppearanceDescription[1];

                    var transparent = new ItemAppearanceDescription
                    {
                        ItemAppearanceType = ItemAppearanceType.NavigationArea,
                        
                        BackgroundColor = new ColorAppearanceDescription
                        {
                            Mode = ColorAppearanceMode.Constant,
                            Color = HtmlColorCreator.FromArgb(0, 0, 0, 0)
                        }
                    };
                    panel.ItemAppearances[0] = transparent;

                    newPanel.LayoutElements = AddArrayElement<ILayoutPanelElementDescription>(newPanel.LayoutElements, panel);

                    // The original panel takes row 0, the AutoExpandAll row, so it fills the space
                    // the reference rows leave.
                    ApplyGridElementProperties(panel.LayoutElementDescription, 0);

                    var index = 1;

                    // Iterates the captured array; each removal assigns a new array to
                    // panel.ViewReferences, so the loop is not disturbed and the panel ends with
                    // an empty array.
                    foreach (var viewReference in viewReferences)
                    {
                        panel.ViewReferences = RemoveArrayElement<ViewReferenceDescription>(panel.ViewReferences, viewReference);
                        newPanel.LayoutElements = AddArrayElement<ILayoutPanelElementDescription>(newPanel.LayoutElements, viewReference);

                        // References take rows 1, 2, … in their original order, matching the Auto
                        // rows added above.
                        ApplyGridElementProperties(viewReference.LayoutElementDescription, index);

                        if (forcedMargin > 0)
                        {
                            if (viewReference.BorderDescription == null)
                            {
                                viewReference.BorderDescription = new BorderDescription();
                            }

                            // With forcedMargin 2, outer margins of 3 left and 0 right become 5
                            // and 2.
                            viewReference.BorderDescription.OuterLeftMargin += forcedMargin;
                            viewReference.BorderDescription.OuterRightMargin += forcedMargin;
                        }
                        index++;
                    }

                    // Screen group elements now belong to the wrapper; the original panel's
                    // property becomes null.
                    newPanel.ScreenGroupElements = panel.ScreenGroupElements;
                    panel.ScreenGroupElements = null;
                }
            }
        }

        /// <summary>
        /// Puts the element in a single cell of the wrapper's one-column grid at the given row.
        /// </summary>
        private void ApplyGridElementProperties(LayoutElementDescription element, int rowIndex)
        {
            element.RowIndex = rowIndex;
            element.ColumnIndex = 0;
            element.ColumnSpan = 1;
            element.RowSpan = 1;
        }

        /// <summary>
        /// For each value of the old appearance enum, finds the default appearance with the same
        /// name or creates and appends one, then fills it from the old system appearance.
        /// </summary>
        private void UpgradeAppearanceTemplates(PresentationData data)
        {
            foreach (OldItemAppearanceType itemAppearanceType in Enum.GetValues(typeof(OldItemAppearanceType)))
            {
                var sysAppearance = OldSystemAppAppearance.GetAppearance(itemAppearanceType);
                // Old and new enum values are matched by name string, not by numeric value.
                var appearanceObject = (data.DefaultItemAppearances ?? new ItemAppearanceDescription[0]).FirstOrDefault(a => a.ItemAppearanceType.ToString() == itemAppearanceType.ToString());
                if (appearanceObject == null)
                {
                    // Enum.Parse throws ArgumentException if the old name has no counterpart in
                    // ItemAppearanceType.
                    var type = (ItemAppearanceType)Enum.Parse(typeof(ItemAppearanceType), itemAppearanceType.ToString());
                    appearanceObject = new ItemAppearanceDescription { ItemAppearanceType = type };
                    data.DefaultItemAppearances = AddArrayElement<ItemAppearanceDescription>(data.DefaultItemAppearances, appearanceObject);
                }

                UpgradeTemplateAppearanceObject
                    (appearanceObject, sysAppearance);
            }
        }

        /// <summary>
        /// Font style and size are copied only when the appearance has none. The three colors are
        /// always passed through UpgradeColorTemplateAppearanceObject.
        /// </summary>
        private void UpgradeTemplateAppearanceObject(ItemAppearanceDescription appearanceObject, OldConstantItemAppearance sysAppearance)
        {
            if (!appearanceObject.FontStyleType.HasValue)
            {
                if (sysAppearance.FontStyleType.HasValue)
                {
                    // The font style is converted by name from the old enum to FontStyleType.
                    var type = (FontStyleType)Enum.Parse(typeof(FontStyleType), sysAppearance.FontStyleType.Value.ToString());
                    appearanceObject.FontStyleType = type;
                }
            }

            if (!appearanceObject.FontSize.HasValue)
            {
                if (sysAppearance.FontSize.HasValue)
                {
                    appearanceObject.FontSize = sysAppearance.FontSize;
                }
            }
            // The second argument is the system color that matches each slot: background,
            // foreground or border.
            appearanceObject.BackgroundColor = UpgradeColorTemplateAppearanceObject(appearanceObject.BackgroundColor, sysAppearance.BackgroundColor);

            appearanceObject.ForegroundColor =
                UpgradeColorTemplateAppearanceObject(appearanceObject.ForegroundColor, sysAppearance.ForegroundColor);

            appearanceObject.BorderColor = UpgradeColorTemplateAppearanceObject(appearanceObject.BorderColor,
                sysAppearance.BorderColor);
        }

        /// <summary>
        /// Returns the existing color object, or a new one if it was null. A color that is not in
        /// Constant mode is switched to Constant and takes the system color. A color already in
        /// Constant mode is left unchanged.
        /// </summary>
        private ColorAppearanceDescription UpgradeColorTemplateAppearanceObject(
            ColorAppearanceDescription colorObject, ColorAppearanceDescription sysAppearanceBackgroundColor)
        {
            if (colorObject == null)
            {
                colorObject = new ColorAppearanceDescription();
            }

            // A new ColorAppearanceDescription with a default Mode that is not Constant also takes
            // this path and receives the system color.
            if(colorObject.Mode != ColorAppearanceMode.Constant)
            {
                colorObject.Mode = ColorAppearanceMode.Constant;
                colorObject.Color = sysAppearanceBackgroundColor.Color;
            }

            return colorObject;
        }

        /// <summary>
        /// If the reference has a NavigationArea appearance, makes sure it also has a
        /// StatusValueTextBox appearance, creating one if needed. It then copies the navigation
        /// area's background and border colors into it. References without a NavigationArea
        /// appearance are left unchanged.
        /// </summary>
        private void UpgradeViewLinkObject(ViewReferenceDescription viewLinkObject)
        {
            var itemAppearanceNavigationArea = (viewLinkObject.ItemAppearances ?? new ItemAppearanceDescription[0]).FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.NavigationArea);
            if (itemAppearanceNavigationArea == null)
            {
                return;
            }

            var itemappearanceValueTextbox = (viewLinkObject.ItemAppearances ?? new ItemAppearanceDescription[0]).FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.StatusValueTextBox);
            if (itemappearanceValueTextbox == null)
            {
                itemappearanceValueTextbox = new ItemAppearanceDescription();
                itemappearanceValueTextbox.ItemAppearanceType = ItemAppearanceType.StatusValueTextBox;
                viewLinkObject.ItemAppearances = AddArrayElement<ItemAppearanceDescription>(viewLinkObject.ItemAppearances, itemappearanceValueTextbox);
            }

            CopyBackgroundAndBorder(itemAppearanceNavigationArea, itemappearanceValueTextbox);
        }

        /// <summary>
        /// Same procedure as UpgradeViewLinkObject, applied to the document's default appearances.
        /// </summary>
        private void UpgradeApplicationPropertiesObjectViewLinkDefault(PresentationData data)
        {
            var itemAppearanceNavigationArea = (data.DefaultItemAppearances ?? new ItemAppearanceDescription[0]).FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.NavigationArea);
            if (itemAppearanceNavigationArea == null)
            {
                return;
            }

            var itemappearanceValueTextbox = (data.DefaultItemAppearances ?? new ItemAppearanceDescription[0]).FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.StatusValueTextBox);
            if (itemappearanceValueTextbox == null)
            {
                itemappearanceValueTextbox = new ItemAppearanceDescription();
                itemappearanceValueTextbox.ItemAppearanceType = ItemAppearanceType.StatusValueTextBox;
                data.DefaultItemAppearances = AddArrayElement<ItemAppearanceDescription>(data.DefaultItemAppearances, itemappearanceValueTextbox);
            }

            CopyBackgroundAndBorder(itemAppearanceNavigationArea, itemappearanceValueTextbox);
        }

        /// <summary>
        /// Only non-null source colors overwrite the destination; a null source color leaves the
        /// destination's value in place.
        /// </summary>
        private void CopyBackgroundAndBorder(ItemAppearanceDescription source, ItemAppearanceDescription destination)
        {
            if (source.BackgroundColor != null)
            {
                destination.BackgroundColor = CloneColor(source.BackgroundColor);
            }

            if (source.BorderColor != null)
            {
                destination.BorderColor = CloneColor(source.BorderColor);
            }
        }

        /// <summary>
        /// Builds a new ColorAppearanceDescription, so the destination does not share the source's
        /// instance.
        /// </summary>
        private ColorAppearanceDescription CloneColor(ColorAppearanceDescription data)
        {
            return new ColorAppearanceDescription
            {
                Color = data.Color,
                ColorType = data.ColorType,
                DataPoint = data.DataPoint,
                Mode = data.Mode
            };
        }

        /// <summary>
        /// Returns a new array with the element appended; a null input is treated as empty, so the
        /// result always has at least one element.
        /// </summary>
        private T[] AddArrayElement<T>(T[] elements, T newElement)
        {
            var list = new List<T>();

            if (elements != null)
            {
                list.AddRange(elements);
            }

            list.Add(newElement);

            return list.ToArray();
        }


        /// <summary>
        /// Returns a new array without the first element equal to the given one; an absent element
        /// or a null input yields a copy, or an empty array.
        /// </summary>
        private T[] RemoveArrayElement<T>(T[] elements, T newElement)
        {
            var list = new List<T>();

            if (elements != null)
            {
                list.AddRange(elements);
            }

            list.Remove(newElement);

            return list.ToArray();
        }

        /// <summary>
        /// Collects view references from message-list, status control and chart panels, per view in
        /// the order GetAllPanelsOfView returns them; a null ViewReferences property adds nothing.
        /// </summary>
        private List<ViewReferenceDescription> GetAllViewReferences(PresentationData data)
        {
            var list = new List<ViewReferenceDescription>();
            foreach (var node in GetAllPanels(data))
            {
                switch (node)
                {
                    case MessageListPanelDescription messageListElement:
                        list.AddRange(messageListElement.ViewReferences ?? Enumerable.Empty<ViewReferenceDescription>());
                        break;

                    case StatusControlPanelDescription statusControlElement:
                        list.AddRange(statusControlElement.ViewReferences ?? Enumerable.Empty<ViewReferenceDescription>());
                        break;

                    case ChartPanelDescription chartElement:
                        list.AddRange(chartElement.ViewReferences ?? Enumerable.Empty<ViewReferenceDescription>());
                        break;
                }
            }

            return list;
        }

        /// <summary>
        /// Reads ChartPanels, StatusControlPanels and MessageListPanels, which UpgradeViewElements
        /// sets to null, so it is only used before that call.
        /// </summary>
        private List<PanelBaseDescription> GetAllPanels(PresentationData data)
        {
            var list = new List<PanelBaseDescription>();

            if(data.Views != null)
            {
                foreach (var view in data.Views)
                {
                    list.AddRange(GetAllPanelsOfView(view));
                }
            }

            return list;
        }

        /// <summary>
        /// Reads the panels from ViewElements, where UpgradeViewElements puts them.
        /// </summary>
        private IEnumerable<PanelBaseDescription> GetAllViewElementPanels(PresentationData data)
        {
            return (data.Views ?? new ViewDescription[0]).SelectMany(v => v.ViewElements ?? new ILayoutPanelElementDescription[0]).OfType<PanelBaseDescription>();
        }

        /// <summary>
        /// Returns message-list, then status control, then chart panels, skipping null arrays.
        /// </summary>
        private List<PanelBaseDescription> GetAllPanelsOfView(ViewDescription view)
        {
            var list = new List<PanelBaseDescription>();

            if(view.MessageListPanels != null)
            {
                list.AddRange(view.MessageListPanels);
            }

            if (view.StatusControlPanels != null)
            {
                list.AddRange(view.StatusControlPanels);
            }

            if (view.ChartPanels != null)
            {
                list.AddRange(view.ChartPanels);
            }

            return list;
        }

        private void UpgradeViewElements(PresentationData data)
        {
            // Align view structure and ensure that only view elements are stored at the view level (not within any panels)
            foreach (var view in data.Views ?? new ViewDescription[0])
            {
                // Any earlier ViewElements content is replaced. Panels are stored in the order
                // chart, status control, message list. A view with no panels gets an empty array.
                var viewElements = new List<ILayoutPanelElementDescription>();

                if (view.ChartPanels != null)
                {
                    viewElements.AddRange(view.ChartPanels);
                    view.ChartPanels = null;
                }

                if (view.StatusControlPanels != null)
                {
                    viewElements.AddRange(view.StatusControlPanels);
                    view.StatusControlPanels = null;
                }

                if (view.MessageListPanels != null)
                {
                    viewElements.AddRange(view.MessageListPanels);
                    view.MessageListPanels = null;
                }

                view.ViewElements = viewElements.ToArray();
            }
        }

        private void UpgradeLayoutElements(PresentationData data)
        {
            //Ensure that only layout elements are saved in the "LayoutElements of panel type" property
            foreach (var node in GetAllPanels(data))
            {
                if (node is StatusControlPanelDescription statusControlElement)
                {
                    // Property names are read in the order given, so LayoutElements lists control
                    // elements first and view references last.
                    UpgradeLayoutElementsAtPanel(statusControlElement, "StatusControlElements", "StatusDisplayElements", "StatusButtonElements", "StatusImageElements", "StatusHyperlinkElements", "ViewReferences");
                }

                if (node is MessageListPanelDescription messageListElement)
                {
                    UpgradeLayoutElementsAtPanel(messageListElement, "StatusDisplayElements");
                }
            }
        }

        /// <summary>
        /// Concatenates the elements of each named property into LayoutElements and sets every
        /// named property to null. Each name must be a public property of the panel's runtime type,
        /// because GetProperty returns null for an unknown name and the next call would throw.
        /// Every element must implement ILayoutPanelElementDescription, or Cast throws
        /// InvalidCastException during AddRange.
        /// </summary>
        private void UpgradeLayoutElementsAtPanel(ILayoutElementsContainerDescription panel, params string[] elementProperties)
        {
            var layoutElements = new List<ILayoutPanelElementDescription>();

            foreach (var elementProperty in elementProperties)
            {
                var property = panel.GetType().GetProperty(elementProperty);
                var elements = property.GetValue(panel) as System.Collections.IEnumerable;
                if (elements != null)
                {
                    layoutElements.AddRange(elements.Cast<ILayoutPanelElementDescription>());
                }

                // Set to null even when it was already null, so none of the old per-type
                // collections remain on the panel.
                property.SetValue(panel, null);
            }

            // Replaces any existing LayoutElements instead of merging with them.
            panel.LayoutElements = layoutElements.ToArray();
        }

        /// <summary>
        /// Gives every screen group element a FlowIndex equal to its RowIndex, and every layout
        /// element a FlowIndex equal to its PositionIndex, so flow order follows the old grid or
        /// position order.
        /// </summary>
        private void UpgradeFlowIndex(PresentationData data)
        {
            foreach (var node in GetAllViewElementPanels(data))
            {
                if (node.ScreenGroupElements != null)
                {
                    foreach (var screenGroupElement in node.ScreenGroupElements)
                    {
                        screenGroupElement.LayoutElementDescription.FlowIndex = screenGroupElement.LayoutElementDescription.RowIndex;
                    }
                }

                if (node is ILayoutElementsContainerDescription layoutElementsContainer)
                {
                    foreach (var layoutElement in layoutElementsContainer.LayoutElements)
                    {
                        layoutElement.LayoutElementDescription.FlowIndex = layoutElement.PositionIndex;
                    }
                }
            }
        }

        private void UpgradeImages(PresentationData data)
        {
        }

        /// <summary>
        /// Shrinks fixed sizes by outer margins: screen group elements use their panel's border,
        /// and layout elements of status control panels use their own border. Layout elements of
        /// message-list panels are not adjusted.
        /// </summary>
        private void UpdateAndCorrectExtents(PresentationData data)
        {
            foreach (var panel in GetAllViewElementPanels(data))
            {
                if (panel.ScreenGroupElements != null)
                {
                    foreach (var screenGroupElement in panel.ScreenGroupElements)
                    {
                        UpdateAndCorrectExtents(panel.BorderDescription, screenGroupElement.LayoutElementDescription);
                    }
                }

                if (panel is StatusControlPanelDescription statusControlPanel && statusControlPanel.LayoutElements != null)
                {
                    foreach (var element in statusControlPanel.LayoutElements)
                    {
                        UpdateAndCorrectExtents(element.BorderDescription, element.LayoutElementDescription);
                    }
                }
            }
        }
        /// <summary>
        /// Width and height are handled separately and only when a fixed value exists; a zero
        /// margin leaves the value untouched.
        /// </summary>
        private void UpdateAndCorrectExtents(BorderDescription borderDescription, LayoutElementDescription layoutElementDescription)
        {
            if(layoutElementDescription.FixedWidth.HasValue)
            {
                var horizontalMargin = GetHorizontalMargin(borderDescription);
                if(horizontalMargin != 0)
                {
                    // Clamped at 0: FixedWidth 100 with margins 5 and 5 becomes 90, while
                    // FixedWidth 6 with the same margins becomes 0.
                    layoutElementDescription.FixedWidth = Math.Max(0, layoutElementDescription.FixedWidth.Value - horizontalMargin);
                }
            }

            if (layoutElementDescription.FixedHeight.HasValue)
            {
                var verticalMargin = GetVerticalMargin(borderDescription);
                if (verticalMargin != 0)
                {
                    layoutElementDescription.FixedHeight = Math.Max(0, layoutElementDescription.FixedHeight.Value - verticalMargin);
                }
            }
        }

        /// <summary>
        /// Sum of the left and right outer margins, for example 3 + 2 = 5.
        /// </summary>
        private double GetHorizontalMargin(BorderDescription borderDescription)
        {
            return borderDescription.OuterLeftMargin + borderDescription.OuterRightMargin;
        }

        private double GetVerticalMargin(BorderDescription borderDescription)
        {
            return borderDescription.OuterTopMargin + borderDescription.OuterBottomMargin;
        }

        /// <summary>
        /// For each view, replaces the inner margin with a new default MarginDescription and turns
        /// on vertical scrolling in every screen group container.
        /// </summary>
        private void UpdateScrollBars(PresentationData data)
        {
            if(data.Views != null)
            {
                foreach (var view in data.Views)
                {
                    view.InnerMargin = new MarginDescription();
                    
                    // Enable the vertical scroll bars of all screen group containers (to allow scrolling if needed)
                    if (view.ScreenGroupContainers != null)
                    {
                        foreach (var container in view.ScreenGroupContainers)
                        {
                            container.LayoutContainerDescription.IsVerticalScrollBarEnabled = true;
                        }
                    }
                }
            }
        }
    }
}
