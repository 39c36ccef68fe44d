/*
 * For each view, rebuilds the row and column definitions of the layout containers of its message
 * list and status control panels and of its screen group containers. Each rebuilt definition list
 * is equal star sizes of 1, with RowCount rows and ColumnCount columns. Whatever definitions were
 * there before are replaced.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_20_To_1_21 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_20_To_1_21()
            : base(new Version(1, 21, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            // A null Views list makes this step a no-op, and each view is handled independently.
            if (data.Views != null)
            {
                foreach (var view in data.Views)
                {
                    var panels = GetAllLayoutPanelsOfView(view);

                    if (panels != null)
                    {
                        foreach (var panel in panels)
                        {
                            // Chart panels are not gathered, so their layout containers keep their
                            // definitions.
                            AddGridLengthDefinitions(panel.LayoutContainerDescription);
                        }
                    }

                    if (view.ScreenGroupContainers != null)
                    {
                        foreach (var screenGroupContainer in view.ScreenGroupContainers)
                        {
                            AddGridLengthDefinitions(screenGroupContainer.LayoutContainerDescription);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows and columns get equal star sizes of 1, for example RowCount 3 and
        /// ColumnCount 2 give three star rows of 1 and two star columns of 1.
        /// </summary>
        private void AddGridLengthDefinitions(LayoutContainerDescription layoutContainerDescription)
        {
            // Both arrays are assigned outright, so any definitions already present are discarded
            // rather than merged.
            layoutContainerDescription.RowDefinitions = GetGridLengthDefinitions(layoutContainerDescription.RowCount, LayoutGridUnitType.Star).ToArray();
            layoutContainerDescription.ColumnDefinitions = GetGridLengthDefinitions(layoutContainerDescription.ColumnCount, LayoutGridUnitType.Star).ToArray();
        }

        private static IEnumerable<LayoutGridLengthDescription> GetGridLengthDefinitions(int lengthCount, LayoutGridUnitType defaultGridUnitType)
        {
            var gridLengths = new List<LayoutGridLengthDescription>();

            // A count of zero or less never enters the loop and yields an empty array.
            for (var lengthIndex = 0; lengthIndex < lengthCount; lengthIndex++)
            {
                gridLengths.Add(new LayoutGridLengthDescription
                {
                    GridUnitType = defaultGridUnitType,
                    Value = 1
                });
            }

            return gridLengths;
        }

        /// <summary>
        /// Only message list and status control panels are gathered; the list is new and never
        /// null, and null panel arrays add nothing.
        /// </summary>
        private List<LayoutPanelDescription> GetAllLayoutPanelsOfView(ViewDescription view)
        {
            var panels = new List<LayoutPanelDescription>();

            if (view.MessageListPanels != null)
            {
                panels.AddRange(view.MessageListPanels);
            }

            if (view.StatusControlPanels != null)
            {
                panels.AddRange(view.StatusControlPanels);
            }

            return panels;
        }
    }
}
