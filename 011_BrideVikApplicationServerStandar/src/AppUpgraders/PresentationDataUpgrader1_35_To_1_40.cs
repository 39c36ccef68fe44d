/*
 * Sets the supported create-dataset initialization types of every recipe table panel to ZeroData
 * and SetPredefinedValues. Execute keeps the data in a field, and
 * SetDefaultDatasetInitializationTypes then gets all RecipeTablePanelDescription instances from
 * FindAllElements. FindAllElements searches both views and view frames, and CollectElements
 * recurses through nested layout containers and status templates to gather the matches.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// This class upgrades the default <see cref="RecipeTableCreateDatasetInitializationType" />
    /// </summary>
    public class PresentationDataUpgrader1_35_To_1_40 : PresentationDataUpgraderStep
    {
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_35_To_1_40() :
            base(new Version(1, 40, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;

            SetDefaultDatasetInitializationTypes();
        }

        /// <summary>
        /// Sets the default <see cref="RecipeTableCreateDatasetInitializationType"/> list for every RecipeTablePanelDescription.
        /// </summary>
        private void SetDefaultDatasetInitializationTypes()
        {
            var supportedTypes = new[]
            {
                RecipeTableCreateDatasetInitializationType.ZeroData, RecipeTableCreateDatasetInitializationType.SetPredefinedValues
            };

            // Every found panel receives the same array instance, so changing that array's
            // contents through one panel would be seen by all of them.
            foreach (var recipeTableDescription in FindAllElements<RecipeTablePanelDescription>(m_PresentationData))
            {
                recipeTableDescription.SupportedCreateDatasetInitializationTypes = supportedTypes;
            }
        }

        private IEnumerable<T> FindAllElements<T>(PresentationData helperPresentationData)
        {
            List<T> foundElements = new List<T>();
            // A null Views or ViewFrames collection is treated as empty rather than stopping the
            // search.
            foreach (var helperViewDescription in helperPresentationData.Views ?? new ViewDescription[0])
            {
                CollectElements(helperViewDescription.ViewElements, foundElements);
            }

            foreach (var helperViewFrameDescription in helperPresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                CollectElements(helperViewFrameDescription.ViewFrameElements, foundElements);
            }

            return foundElements;
        }

        private void CollectElements<T>(IEnumerable<ILayoutPanelElementDescription> elements, List<T> foundElements)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var element in elements)
            {
                // A matching element is added and is still searched for children, so a matching
                // container also contributes any matching elements nested inside it.
                if (element is T found)
                {
                    foundElements.Add(found);
                }

                // Status templates are tested before the general container interface, and their
                // children come from their control panel's layout elements rather than from their
                // own.
                if (element is StatusTemplateElementDescription statusTemplateElementDescription)
                {
                    CollectElements(statusTemplateElementDescription.ControlPanelDescription.LayoutElements, foundElements);
                }
                else if (element is ILayoutElementsContainerDescription layoutElementsContainerDescription)
                {
                    CollectElements(layoutElementsContainerDescription.LayoutElements, foundElements);
                }
            }
        }
    }
}
