/*
 * For every screen group and every view, finds the view's screen group container whose type
 * matches the group's, or adds one; newly added containers are single column with row spacing 10
 * and column spacing 1. When that container is single column, the view's message list, status
 * control and chart panels are sorted by PositionIndex. Each panel then gets a screen group
 * element of that type with a row index. Visible panels take consecutive rows from 0, and hidden
 * ones take 10000. Matching containers and elements are reused and their row index overwritten.
 * Arrays grow by copying into new arrays through AddArrayElement.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_17_To_1_18 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_17_To_1_18()
            : base(new Version(1, 18, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            AddScreenGroupInformationToViewObjects(data);
        }

        private void AddScreenGroupInformationToViewObjects(PresentationData data)
        {
            // If either collection is null, nothing is changed.
            if (data.Views != null && data.ScreenGroups != null)
            {
                foreach (var screenGroup in data.ScreenGroups)
                {
                    foreach (var view in data.Views)
                    {
                        // Found containers keep their own layout type, so panels are only re-rowed
                        // when the container is single column, which every newly created container
                        // is.
                        var screenGroupContainer = EnsureScreenGroupContainerCreated(view, screenGroup);
                        if (screenGroupContainer.LayoutContainerDescription.LayoutPanelType == LayoutPanelType.SingleColumn)
                        {
                            // OrderBy is stable, so panels with equal PositionIndex keep their
                            // gathering order: message list, then status control, then chart
                            // panels.
                            var viewPanels = GetAllPanelsOfView(view).OrderBy(a => a.PositionIndex).ToList();
                            // nextIndex is passed through each call so visible panels get
                            // consecutive rows; for example visible A, hidden B and visible C
                            // become rows 0, 10000 and 1.
                            var nextIndex = 0;

                            foreach (var panel in viewPanels)
                            {
                                nextIndex = EnsureScreenGroupElementCreated(panel, screenGroup, nextIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the panel's first element whose ScreenGroupType matches, or appends a new one with
        /// an empty layout element, sets its RowIndex and returns the row the next visible panel
        /// should use.
        /// </summary>
        private int EnsureScreenGroupElementCreated(PanelBaseDescription panel, ScreenGroupDescription screenGroup, int nextIndex)
        {
            ScreenGroupElementDescription screenGroupElement = null;

            if (panel.ScreenGroupElements != null)
            {
                foreach (var element in panel.ScreenGroupElements)
                {
                    if (element.ScreenGroupType == screenGroup.ScreenGroupType)
                    {
                        screenGroupElement = element;
                        break;
                    }
                }
            }

            if (screenGroupElement == null)
            {
                screenGroupElement = new ScreenGroupElementDescription
                {
                    ScreenGroupType = screenGroup.ScreenGroupType,
                    LayoutElementDescription = new LayoutElementDescription()
                };

                // The panel's array is replaced by a copy one element longer, so a null array
                // becomes a single-element one.
                panel.ScreenGroupElements = AddArrayElement(panel.ScreenGroupElements, screenGroupElement);
            }

            // When hidden, put panel at end using an arbitrary high number
            if (screenGroupElement.IsHidden)
            {
                screenGroupElement.LayoutElementDescription.RowIndex = 10000;
            }
            else
            {
                // An element that already existed has its earlier RowIndex overwritten here as
                // well.
                screenGroupElement.LayoutElementDescription.RowIndex = nextIndex;
                nextIndex++;
            }

            return nextIndex;
        }

        /// <summary>
        /// The list is new and is never null; a null panel array simply adds nothing.
        /// </summary>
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
        /// The first container with a matching ScreenGroupType wins, and later duplicates are
        /// ignored.
        /// </summary>
        private ScreenGroupContainerDescription EnsureScreenGroupContainerCreated(ViewDescription view, ScreenGroupDescription screenGroup)
        {
            ScreenGroupContainerDescription screenGroupContainer = null;

            if (view.ScreenGroupContainers != null)
            {
                foreach (var container in view.ScreenGroupContainers)
                {
                    if (container.ScreenGroupType == screenGroup.ScreenGroupType)
                    {
                        screenGroupContainer = container;
                        break;
                    }
                }
            }

            if (screenGroupContainer != null)
            {
                return screenGroupContainer;
            }

            // Create a new container
            screenGroupContainer = new ScreenGroupContainerDescription
            {
                ScreenGroupType = screenGroup.ScreenGroupType,
                LayoutContainerDescription = new LayoutContainerDescription
                {
                    LayoutPanelType = LayoutPanelType.SingleColumn,
                    RowSpacing = 10,
                    ColumnSpacing = 1
                }
            };

            view.ScreenGroupContainers = AddArrayElement(view.ScreenGroupContainers, screenGroupContainer);

            return screenGroupContainer;
        }

        /// <summary>
        /// Builds a fresh array instead of resizing in place; for example [a, b] plus c gives [a,
        /// b, c], and a null input gives [c].
        /// </summary>
        private T[] AddArrayElement<T>(T[] elements, T newElement)
        {
            var elementList = new List<T>();

            if (elements != null)
            {
                elementList.AddRange(elements);
            }

            elementList.Add(newElement);

            return elementList.ToArray();
        }
    }
}
