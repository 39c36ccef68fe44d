/*
 * Upgrades presentation data to version 1.33. Execute stores the data in a shared field and runs
 * four passes in order. They copy each view's Id into ViewId, add a display entry and language
 * texts for each access control role, give every view reference a numbered id, and reset input
 * lock and control confirmation settings. FindAllElements and CollectElements supply the element
 * lists: they walk views and then view frames depth first, into template control panels and
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_31_To_1_33 : PresentationDataUpgraderStep
    {
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_31_To_1_33()
            : base(new Version(1, 33, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;
            SetViewIds();
            AddDisplayUserRoles();
            AddViewReferenceIds();
            AddInputLockBehaviorAndControlConfirmation();
        }

        private void AddInputLockBehaviorAndControlConfirmation()
        {
            // Unlike the 1.31 step, every matching element, including status templates, gets both
            // descriptions, and the input lock is never ignored. Values set by earlier steps are
            // overwritten.
            foreach (var element in FindAllElements<ILayoutPanelElementDescription>(m_PresentationData))
            {
                if (element is ILayoutPanelElementDescriptionInputLockBehaviorSupport inputLockBehavior)
                {
                    inputLockBehavior.InputLockBehaviorDescription = new InputLockBehaviorDescription();
                    inputLockBehavior.InputLockBehaviorDescription.IsInputLockIgnored = false;
                }

                if (element is ILayoutPanelElementDescriptionControlConfirmationSupport controlConfirmation)
                {
                    controlConfirmation.ControlConfirmationDescription = new ControlConfirmationDescription();
                    controlConfirmation.ControlConfirmationDescription.IsControlConfirmationRequired = false;
                }
            }
        }

        private void SetViewIds()
        {
            if (m_PresentationData.Views != null)
            {
                foreach (var view in m_PresentationData.Views)
                {
                    // Views are changed in place. Views without an Id simply get a null ViewId.
                    view.ViewId = view.Id;
                }
            }
        }

        private void AddViewReferenceIds()
        {
            // Ids follow traversal order, with each parent before its nested elements and views
            // before view frames. Three references found get the fixed prefix plus _0, _1 and _2.
            // The invariant culture keeps the digits plain, and existing ids are overwritten.
            var elements = FindAllElements<ViewReferenceDescription>(m_PresentationData).ToList();
            int i = 0;
            foreach (var element in elements)
            {
                element.Id = $"ViewReferenceABCDEFG_{i.ToString(CultureInfo.InvariantCulture)}";
                i++;
            }
        }

        /// <summary>
        /// The configuration object is created even when there is no access control data. A null
        /// Roles array counts as empty.
        /// </summary>
        private void AddDisplayUserRoles()
        {
            if (m_PresentationData.UserDisplayConfiguration == null)
            {
                m_PresentationData.UserDisplayConfiguration = new UserDisplayConfigurationData();
            }

            if (m_PresentationData.AccessControlData != null)
            {
                foreach (var role in m_PresentationData.AccessControlData.Roles ?? Array.Empty<RoleData>())
                {
                    AddDisplayUserRole(role);
                }
            }
        }

        /// <summary>
        /// A role named Operator gets the text id Role.Operator. Every language gains an entry
        /// mapping that id to the role name, and one UserRoleDisplayDescription is appended.
        /// Existing entries are not checked, so running this twice duplicates them.
        /// </summary>
        private void AddDisplayUserRole(RoleData role)
        {
            var roleName = role.Name;
            var textId = $"Role.{roleName}";

            // texts
            foreach (var text in m_PresentationData.LanguageTexts ?? new LanguageTextData[0])
            {
                text.Texts = AddArrayElement(text.Texts,
                    new TextDescription
                    {
                        TextId = textId,
                        DisplayText = roleName
                    });
            }

            // description
            var roleDisplay = new UserRoleDisplayDescription
            {
                Name = roleName,
                TextId = textId,
            };

            if (m_PresentationData.UserDisplayConfiguration == null)
            {
                m_PresentationData.UserDisplayConfiguration = new UserDisplayConfigurationData();
            }

            m_PresentationData.UserDisplayConfiguration.UserRoles = AddArrayElement(m_PresentationData.UserDisplayConfiguration.UserRoles, roleDisplay);
        }

        /// <summary>
        /// A null array counts as empty. The result is a new array with newElement added last.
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

        /// <summary>
        /// Returns every element of type T in views and view frames, as a list in traversal order.
        /// Null Views or ViewFrames count as empty.
        /// </summary>
        private IEnumerable<T> FindAllElements<T>(PresentationData helperPresentationData)
        {
            var foundElements = new List<T>();
            foreach (var view in helperPresentationData.Views ?? new ViewDescription[0])
            {
                CollectElements(view.ViewElements, foundElements);
            }

            foreach (var viewFrame in helperPresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                CollectElements(viewFrame.ViewFrameElements, foundElements);
            }

            return foundElements;
        }

        /// <summary>
        /// Like the older steps, this skips a null element list.
        /// </summary>
        private void CollectElements<T>(IEnumerable<ILayoutPanelElementDescription> elements, List<T> foundElements)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var element in elements)
            {
                // A match is added before its children are visited, which gives the parent-first
                // order used for numbering view reference ids.
                if (element is T t)
                {
                    foundElements.Add(t);
                }

                // For a status template, only its control panel's elements are visited. The
                // container branch is checked only for other elements.
                if (element is StatusTemplateElementDescription statusTemplateElementDescription)
                {
                    CollectElements(statusTemplateElementDescription.ControlPanelDescription.LayoutElements, foundElements);
                }
                else if (element is ILayoutElementsContainerDescription containerDescription)
                {
                    CollectElements(containerDescription.LayoutElements, foundElements);
                }
            }
        }
    }
}
