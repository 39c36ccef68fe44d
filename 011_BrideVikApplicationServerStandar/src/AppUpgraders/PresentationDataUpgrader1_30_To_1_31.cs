/*
 * Upgrades presentation data to version 1.31. Execute stores the data in a shared field and runs
 * four passes in order. The first moves per-element disabled transparency overrides into item
 * appearance effects. The second sets panel border margins, and the third appends view dialog
 * default appearances. The last sets control confirmation and input lock descriptions and reduces
 * click actions. The transparency pass runs before the view dialog appearances are appended, so
 * any defaults it copies come only from appearances already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Shared.Upgrade_1_31;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public class PresentationDataUpgrader1_30_To_1_31 : PresentationDataUpgraderStep
    {
        /// <summary>
        /// Assigned in Execute and read by every pass, so the helpers depend on Execute having run
        /// first.
        /// </summary>
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_30_To_1_31()
            : base(new Version(1, 31, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;
            UpgradeDisabledTransparencyOverride();
            SetDefaultPanelPadding();
            AddViewDialogAppearances();
            UpgradeControlOptionsAndClick();
        }

        /// <summary>
        /// Only Panel appearances that already have a Border are changed. Their margin becomes left
        /// 0, top 2, right 0, bottom 2, replacing any earlier margin. Appearances without a border
        /// are left alone.
        /// </summary>
        private void SetDefaultPanelPadding()
        {
            if (m_PresentationData.DefaultItemAppearances != null)
            {
                foreach (var appearance in m_PresentationData.DefaultItemAppearances)
                {
                    if (appearance.ItemAppearanceType == ItemAppearanceType.Panel && appearance.Border != null)
                    {
                        appearance.Border.Margin = new MarginDescription
                        {
                            Left = 0,
                            Top = 2,
                            Right = 0,
                            Bottom = 2
                        };
                    }
                }
            }
        }

        private void UpgradeDisabledTransparencyOverride()
        {
            foreach (var view in m_PresentationData.Views ?? new ViewDescription[0])
            {
                UpgradeDisabledTransparencyOverrideLayoutPanelElementRecursive(view.ViewElements);
            }

            foreach (var viewFrame in m_PresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                UpgradeDisabledTransparencyOverrideLayoutPanelElementRecursive(viewFrame.ViewFrameElements);
            }
        }

        /// <summary>
        /// An element is processed, and its children visited, only when its
        /// EnabledDisabledDescription has a non-empty DataPoint. Children of an element without a
        /// data point are never reached.
        /// </summary>
        private void UpgradeDisabledTransparencyOverrideLayoutPanelElementRecursive(IEnumerable<ILayoutPanelElementDescription> elements)
        {
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    if (!string.IsNullOrEmpty(element.EnabledDisabledDescription?.DataPoint))
                    {
                        if (element is StatusTemplateElementDescription statusTemplateElementDescription)
                        {
                            // The control panel's setting is reset; the override is taken from the
                            // template itself, which holds the data point.
                            statusTemplateElementDescription.ControlPanelDescription.EnabledDisabledDescription = new EnabledDisabledDescription();
                            // The template's own override is moved, using the template's
                            // description because its control panel description was just reset.
                            TakeoverDisabledTransparencyOverridePoperty(statusTemplateElementDescription);
                            UpgradeDisabledTransparencyOverrideLayoutPanelElementRecursive(statusTemplateElementDescription.ControlPanelDescription.LayoutElements);
                        }
                        else
                        {
                            TakeoverDisabledTransparencyOverridePoperty(element);
                            if (element is ILayoutElementsContainerDescription containerDescription)
                            {
                                UpgradeDisabledTransparencyOverrideLayoutPanelElementRecursive(containerDescription.LayoutElements);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller has already checked that EnabledDisabledDescription is non-null. A null
        /// override does nothing. Otherwise the value is written into Effects for each appearance
        /// type returned by GetEffectsItemTypes, creating appearances where needed.
        /// </summary>
        private void TakeoverDisabledTransparencyOverridePoperty(ILayoutPanelElementDescription element)
        {
            var value = element.EnabledDisabledDescription.DisabledTransparencyOverride;
            if (value.HasValue)
            {
                foreach (var appearanceTypeType in GetEffectsItemTypes(element))
                {
                    var itemAppearanceDescription = GetOrCreateItemAppearanceDescription(element, appearanceTypeType);
                    itemAppearanceDescription.Effects.DisabledTransparencyOverride = value.Value;
                }
            }
        }

        /// <summary>
        /// Returns the element's own appearance of the given type unchanged if one exists.
        /// Otherwise it creates one with new Effects, copies Shadow and Transparency from the
        /// data's default appearance of that type when present, and appends it to the element's
        /// ItemAppearances.
        /// </summary>
        private ItemAppearanceDescription GetOrCreateItemAppearanceDescription(ILayoutPanelElementDescription element, ItemAppearanceType itemAppearanceType)
        {
            var itemAppearanceDescription = element.ItemAppearances?.FirstOrDefault(a => a.ItemAppearanceType == itemAppearanceType);
            if (itemAppearanceDescription == null)
            {
                itemAppearanceDescription = new ItemAppearanceDescription();
                itemAppearanceDescription.ItemAppearanceType = itemAppearanceType;
                itemAppearanceDescription.Effects = new EffectsAppearanceDescription();

                var defaultItemAppearance = m_PresentationData.DefaultItemAppearances?.FirstOrDefault(a => a.ItemAppearanceType == itemAppearanceType);
                if (defaultItemAppearance != null)
                {
                    itemAppearanceDescription.Effects.Shadow = defaultItemAppearance.Effects.Shadow;
                    itemAppearanceDescription.Effects.Transparency = defaultItemAppearance.Effects.Transparency;
                }

                element.ItemAppearances = AddArrayElement(element.ItemAppearances, itemAppearanceDescription);
            }

            return itemAppearanceDescription;
        }

        /// <summary>
        /// A null array counts as empty. The result is a new array with newElement last.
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
        /// A view reference gets two types: ViewReference and ViewReferenceViewTitle. A status
        /// button gets ViewReference only. Any other element gets StatusLabel. So an override of
        /// 0.5 on a view reference sets DisabledTransparencyOverride to 0.5 in two appearances.
        /// </summary>
        private IEnumerable<ItemAppearanceType> GetEffectsItemTypes(ILayoutPanelElementDescription element)
        {
            if (element is ViewReferenceDescription)
            {
                return new[] {
                    ItemAppearanceType.ViewReference,
                    ItemAppearanceType.ViewReferenceViewTitle
                };
            }
            else if (element is StatusButtonElementDescription)
            {
                return new[] {
                    ItemAppearanceType.ViewReference
                };
            }

            return new[] { ItemAppearanceType.StatusLabel };
        }

        /// <summary>
        /// Copies the existing defaults, appends the ones built by TemplateAppearanceCreator_1_31
        /// and replaces the array. Existing entries keep their order, and the new ones go at the
        /// end.
        /// </summary>
        private void AddViewDialogAppearances()
        {
            var appearances = new List<ItemAppearanceDescription>(m_PresentationData.DefaultItemAppearances);
            appearances.AddRange(TemplateAppearanceCreator_1_31.CreateViewDialogItemAppearanceDescriptions());
            m_PresentationData.DefaultItemAppearances = appearances.ToArray();
        }

        private void UpgradeControlOptionsAndClick()
        {
            foreach (var view in m_PresentationData.Views ?? new ViewDescription[0])
            {
                UpgradeControlOptionsAndClickRecursive(view.ViewElements);
            }

            foreach (var viewFrame in m_PresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                UpgradeControlOptionsAndClickRecursive(viewFrame.ViewFrameElements);
            }
        }

        /// <summary>
        /// A status template only passes recursion to its control panel elements. It gets no
        /// descriptions itself here. Every other element is checked separately against each support
        /// interface, so one element can receive all three upgrades before its children are
        /// visited.
        /// </summary>
        private void UpgradeControlOptionsAndClickRecursive(IEnumerable<ILayoutPanelElementDescription> elements)
        {
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    if (element is StatusTemplateElementDescription statusTemplateElementDescription)
                    {
                        UpgradeControlOptionsAndClickRecursive(statusTemplateElementDescription.ControlPanelDescription.LayoutElements);
                    }
                    else
                    {
                        if (element is ILayoutPanelElementDescriptionControlConfirmationSupport controlConfirmation)
                        {
                            // Replaces any earlier confirmation setting with a new default
                            // description.
                            controlConfirmation.ControlConfirmationDescription = new ControlConfirmationDescription();
                        }

                        if (element is ILayoutPanelElementDescriptionInputLockBehaviorSupport inputLockBehavior)
                        {
                            inputLockBehavior.InputLockBehaviorDescription = new InputLockBehaviorDescription();
                            // The ignored flag depends only on the element's type, through
                            // GetIsInputLockIngnored.
                            inputLockBehavior.InputLockBehaviorDescription.IsInputLockIgnored = GetIsInputLockIngnored(element);
                        }

                        if (element is ILayoutPanelElementDescriptionUserActionsSupport userActions)
                        {
                            UpgradeUserActions(userActions);
                        }

                        if (element is ILayoutElementsContainerDescription containerDescription)
                        {
                            UpgradeControlOptionsAndClickRecursive(containerDescription.LayoutElements);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for view references, hyperlinks and message status elements; false for every other
        /// type.
        /// </summary>
        private bool GetIsInputLockIngnored(ILayoutPanelElementDescription element)
        {
            if (element is ViewReferenceDescription || element is StatusHyperlinkElementDescription || element is MessageStatusElementDescription)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Touch control counts as supported unless the element is a hoist button, or a shape whose
        /// left click is missing or is a SetValue action. If supported, the left click is retyped
        /// as KeyPress and the action list is cut down to that one action. Otherwise, a SetValue
        /// right click with no data point leaves only the left click. Example: a normal button with
        /// LeftClick and RightClick ends up with a single KeyPress action.
        /// </summary>
        private void UpgradeUserActions(ILayoutPanelElementDescriptionUserActionsSupport userActionsSupport)
        {
            // Each lookup takes the first action of its event type. The result is null when the
            // list is null or holds no such action.
            var leftClick = userActionsSupport.UserEventActions?.FirstOrDefault(a => a.UserEventType == UserEventType.LeftClick);
            var rightClick = userActionsSupport.UserEventActions?.FirstOrDefault(a => a.UserEventType == UserEventType.RightClick);

            var supportsTouchControl = true;

            if (userActionsSupport is StatusButtonElementDescription button && button.ButtonType == ButtonType.Hoist)
            {
                supportsTouchControl = false;
            }

            if (userActionsSupport is StatusShapeElementDescription)
            {
                if (leftClick == null || leftClick.ActionType == UserEventActionType.SetValue)
                {
                    supportsTouchControl = false;
                }
            }

            if (supportsTouchControl)
            {
                // treat KeyPress as LeftClick
                if (leftClick != null)
                {
                    leftClick.UserEventType = UserEventType.KeyPress;
                }

                // When UserEventActions is null, Count() is skipped and null > 1 is false, so a
                // null list stays untouched. A single action is already just the retyped left
                // click.
                if (userActionsSupport.UserEventActions?.Count() > 1)
                {
                    userActionsSupport.UserEventActions = new[] { leftClick };
                }
            }
            else if (rightClick != null && rightClick.ActionType == UserEventActionType.SetValue)
            {
                if (string.IsNullOrEmpty(rightClick.DataPointSetValue?.DataPoint))
                {
                    userActionsSupport.UserEventActions = new[] { leftClick };
                }
            }
        }
    }
}
