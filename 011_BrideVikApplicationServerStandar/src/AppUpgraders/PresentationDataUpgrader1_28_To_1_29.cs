/*
 * Upgrades presentation data to version 1.29. Execute stores the data in a field that both passes
 * share, then runs them in order. The first pass appends one default item appearance for each
 * element and effect pair from ElementsWithEffectsProvider. The second pass gives every layout
 * element in views and view frames a new EnabledDisabledDescription, walking into status template
 * control panels and container elements.
 */
using System.Collections.Generic;
using System.Linq;

using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Shared.Upgrade_1_29;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_28_To_1_29 : PresentationDataUpgraderStep
    {
        /// <summary>
        /// Set by Execute before either pass runs, so the private helpers only work when called
        /// through Execute.
        /// </summary>
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_28_To_1_29()
            : base(new System.Version(1, 29, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;
            UpgradeTemplateAppearances();
            UpgradeEnabledDisabled();
        }

        private void UpgradeEnabledDisabled()
        {
            // A null Views or ViewFrames array is treated as empty, so data without views still
            // upgrades.
            foreach (var view in m_PresentationData.Views ?? new ViewDescription[0])
            {
                UpgradeLayoutPanelElementRecursive(view.ViewElements);
            }

            foreach (var viewFrame in m_PresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                UpgradeLayoutPanelElementRecursive(viewFrame.ViewFrameElements);
            }
        }

        private void UpgradeLayoutPanelElementRecursive(IEnumerable<ILayoutPanelElementDescription> elements)
        {
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    // A status template gets two new descriptions, one on itself and one on its
                    // control panel. Recursion then follows the control panel's layout elements,
                    // not the container branch below.
                    if (element is StatusTemplateElementDescription statusTemplateElementDescription)
                    {
                        element.EnabledDisabledDescription = new EnabledDisabledDescription();
                        statusTemplateElementDescription.ControlPanelDescription.EnabledDisabledDescription = new EnabledDisabledDescription();
                        UpgradeLayoutPanelElementRecursive(statusTemplateElementDescription.ControlPanelDescription.LayoutElements);
                    }
                    else
                    {
                        // Any existing description is replaced, not merged.
                        element.EnabledDisabledDescription = new EnabledDisabledDescription();

                        if (element is ILayoutElementsContainerDescription containerDescription)
                        {
                            UpgradeLayoutPanelElementRecursive(containerDescription.LayoutElements);
                        }
                    }
                }
            }
        }

        private void UpgradeTemplateAppearances()
        {
            // Every effect item of every element adds one appearance, so N elements with M effects
            // each append N×M entries.
            foreach (var elementWithEffects in ElementsWithEffectsProvider.GetElementsWithEffects())
            {
                foreach (var effect in elementWithEffects.EffectItems)
                {
                    AppendTemplateAppearance(elementWithEffects.ElementName, effect.EffectsItemName);
                }
            }
        }

        private void AppendTemplateAppearance(string elementName, string itemEffectsItemName)
        {
            // Enum.Parse ignores case, so an item name "statuslabel" yields
            // ItemAppearanceType.StatusLabel. A name with no matching member throws and stops the
            // step part way through.
            var temp = new ItemAppearanceDescription
            {
                ElementName = elementName,
                ItemAppearanceType = (ItemAppearanceType)System.Enum.Parse(typeof(ItemAppearanceType), itemEffectsItemName, true),
                Effects = new EffectsAppearanceDescription
                {
                    Shadow = null,
                    Transparency = 0.0
                },
            };

            // Entries are appended without checking for an existing appearance with the same
            // element and type.
            m_PresentationData.DefaultItemAppearances = AddArrayElement(m_PresentationData.DefaultItemAppearances, temp);
        }

        /// <summary>
        /// Builds a new array instead of growing the old one. A null input counts as empty: null
        /// plus x gives [x], and [a, b] plus c gives [a, b, c].
        /// </summary>
        private static T[] AddArrayElement<T>(T[] elements, T newElement)
        {
            var list = new List<T>();
            if (elements != null)
            {
                list.AddRange(elements);
            }

            list.Add(newElement);
            return list.ToArray();
        }
    }
}
