/*
 * Upgrades a PresentationData object graph in place from the 1.27 appearance model to the 1.28
 * one. Execute stores the data and an index of all 1.28 appearance elements in fields, then runs
 * four steps in order. First it rebuilds the global default item appearances as per-element
 * templates. Next it walks every view and view frame tree, turning old border, image, alignment,
 * text and action settings on each designer object into ItemAppearanceDescription entries. Last it
 * pushes input-lock and PIN settings from control panels down to screen groups and child elements.
 * Most conversions go through GetOrCreateAppearanceDescription, which finds or appends an entry
 * keyed by appearance type and element name, and a reflection-based SetAppearanceProperty that
 * writes into nested parts created on demand. Arrays are never changed in place; AddArrayElement
 * and RemoveArrayElement return new arrays that callers write back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.App.Base.PresentationDataServices._Upgrade._VersionSpecific._Helpers_1_28;
using BrideVik.Shared.Upgrade_1_28;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    /// <summary>
    /// One step of the presentation data upgrade chain. Its two instance fields hold per-run state
    /// that Execute overwrites at its start, so concurrent Execute calls on one instance would
    /// share them.
    /// </summary>
    public class PresentationDataUpgrader1_27_To_1_28 : PresentationDataUpgraderStep
    {
        /// <summary>
        /// Appearance element descriptions from AppearanceElementsProvider, keyed by element name.
        /// UpgradeDesignerObject looks each designer object's derived name up here and gets a
        /// KeyNotFoundException for a name the provider does not list.
        /// </summary>
        private Dictionary<string, AppearanceElement128> m_AllAppearanceElementsDictionary;
        /// <summary>
        /// The data being upgraded. Execute sets it, and the instance helpers read it, so they only
        /// work after Execute has started.
        /// </summary>
        private PresentationData m_PresentationData;

        public PresentationDataUpgrader1_27_To_1_28() : base(new Version(1, 28, 0, 0))
        {
        }

        /// <summary>
        /// Runs the whole upgrade on the given data; every step mutates that object graph directly
        /// and nothing is returned.
        /// </summary>
        public override void Execute(PresentationData data)
        {
            m_PresentationData = data;
            // Rebuilt on every call. Dictionary.Add throws ArgumentException if the provider
            // returns two elements with the same name.
            m_AllAppearanceElementsDictionary = GetAllAppearanceElementsDictionary();

            // Order matters. UpgradeAllDesignerObjects replaces each button's UserEventActions,
            // and UpgradeIsControlPinRequired then marks those actions. Running the PIN step first
            // would leave the new button actions without the flag.
            CreateTemplateAppearanceObjects();
            UpgradeAllDesignerObjects();
            UpgradeControlInputLockMode();
            UpgradeIsControlPinRequired();
        }

        /// <summary>
        /// Rebuilds DefaultItemAppearances in four passes. It indexes the old defaults by type name
        /// and drops duplicates, appends per-element templates derived from them, removes every
        /// indexed old default, and finally removes entries without an element name.
        /// </summary>
        private void CreateTemplateAppearanceObjects()
        {
            var existingInDefaultDictionary = new Dictionary<string, ItemAppearanceDescription>();
            if (m_PresentationData.DefaultItemAppearances.Any())
            {
                // Keeps the first default of each type name and drops later ones of the same type.
                // The loop runs over a ToArray snapshot so the property can be reassigned inside
                // it.
                foreach (var existingDefault in m_PresentationData.DefaultItemAppearances.ToArray())
                {
                    if (existingInDefaultDictionary.ContainsKey(existingDefault.ItemAppearanceType.ToString()))
                    {
                        m_PresentationData.DefaultItemAppearances = RemoveArrayElement(m_PresentationData.DefaultItemAppearances, existingDefault);
                    }
                    else
                    {
                        existingInDefaultDictionary.Add(existingDefault.ItemAppearanceType.ToString(), existingDefault);
                    }
                }
            }

            // Templates are built only for elements whose name is among the old element names; all
            // others get no default entries here.
            var allAppearanceElements = AppearanceElementsProvider.GetAllAppearanceElements();
            foreach (var elementDesciption in allAppearanceElements)
            {
                if (AppearanceUtilities.GetOldElementNames().Contains(elementDesciption.ElementName))
                {
                    CreateTemplateAppearanceObjectsForElement(elementDesciption, existingInDefaultDictionary);
                }
            }
            // Every indexed old default is removed once the templates exist, whether or not a
            // template used it. Cloned and fresh templates are separate objects, so they stay.
            foreach (var existingDefault in existingInDefaultDictionary.Values)
            {
                m_PresentationData.DefaultItemAppearances = RemoveArrayElement(m_PresentationData.DefaultItemAppearances, existingDefault);
            }
            // Entries with a null or empty ElementName are also removed. The Where enumerates the
            // array read when the loop starts, so reassigning the property inside does not disturb
            // it. A null array counts as empty here.
            foreach (var toBeEleted in (m_PresentationData.DefaultItemAppearances ?? new ItemAppearanceDescription[0]).Where(a => string.IsNullOrEmpty(a.ElementName)))
            {
                m_PresentationData.DefaultItemAppearances = RemoveArrayElement(m_PresentationData.DefaultItemAppearances, toBeEleted);
            }


        }

        /// <summary>
        /// Appends one default appearance per item of a 1.28 element. Each item's new type is
        /// mapped back to an old type name. If the index holds that name, the entry is a deep Clone
        /// of the old default with type and element name replaced; otherwise it is a blank entry.
        /// Afterwards, fixed colors are applied for sliders and sub-buttons, and button image
        /// colors are copied from fonts.
        /// </summary>
        private void CreateTemplateAppearanceObjectsForElement(AppearanceElement128 elementDescription, Dictionary<string, ItemAppearanceDescription> oldAppearanceDescriptions)
        {
            //New appearance objects
            foreach (var itemDescription in elementDescription.Items)
            {
                // The old type name is the lookup key into the index built from
                // ItemAppearanceType.ToString(). On a miss, TryGetValue leaves the local null.
                var oldAppearanceTypeName = AppearanceUtilities.GetOldItemAppearanceType(itemDescription.ItemAppearanceType, elementDescription.ElementName, true);

                ItemAppearanceDescription oldItemAppearanceDescription = null;
                oldAppearanceDescriptions.TryGetValue(oldAppearanceTypeName, out oldItemAppearanceDescription);

                ItemAppearanceDescription newAppearanceDescription;
                if (oldItemAppearanceDescription == null)
                {
                    newAppearanceDescription = new ItemAppearanceDescription()
                    {
                        ItemAppearanceType = itemDescription.GetItemAppearanceType(),
                        ElementName = elementDescription.ElementName
                    };
                }
                else
                {
                    newAppearanceDescription = Clone(oldItemAppearanceDescription);
                    newAppearanceDescription.ItemAppearanceType = itemDescription.GetItemAppearanceType();
                    newAppearanceDescription.ElementName = elementDescription.ElementName;
                }


                // The entry is appended before its properties are set. The later
                // SetAppearanceProperty calls change this same object, so the stored array entry
                // receives them.
                m_PresentationData.DefaultItemAppearances = AddArrayElement(m_PresentationData.DefaultItemAppearances, newAppearanceDescription);

                //Apply langused appearancs
                foreach (var appearanceProperty in itemDescription.Properties)
                {
                    // The value prefers the old property default for this element, item and
                    // property, and falls back to the 1.28 default. It is then converted to the
                    // presentation type. It is computed for every property but written only under
                    // the condition below.
                    var value = PresentationAppearanceUtilities.GetPresentationValue(AppearanceUtilities.TryGetOldPropertyDefault(elementDescription.ElementName, itemDescription.ItemAppearanceType, appearanceProperty.Name) ?? appearanceProperty.DefaultValue, appearanceProperty.GetAppearancePropertyType());
                    //Only properties the old appearance did not support get their new default
                    if (!AppearanceUtilities.IsPropertySupportedInOldAppearance(oldAppearanceTypeName, appearanceProperty.Name))
                    {
                        SetAppearanceProperty(newAppearanceDescription, appearanceProperty.GetAppearancePropertyType(), value);
                    }
                }
                // Slider templates get a border color equal to their current foreground color
                // value, plus a background from a fixed color string. Both override what the
                // property loop above wrote.
                if (itemDescription.ItemAppearanceType == "SimpleSlider")
                {
                    SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.BorderColor, GetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.ForegroundColor));
                    SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.BackgroundColor, PresentationAppearanceUtilities.GetPresentationValue("0, 255, 255, 255", AppearancePropertyType_1_28.BackgroundColor));
                }
                // Every sub-button type except TextCommandButton gets a fixed foreground color
                // string, overriding its cloned or default value.
                if (AppearanceUtilities.IsSubButton(itemDescription.ItemAppearanceType) && itemDescription.ItemAppearanceType != "TextCommandButton")
                {
                    SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.ForegroundColor, PresentationAppearanceUtilities.GetPresentationValue("0, 0, 0", AppearancePropertyType_1_28.ForegroundColor));
                }
            }
            // Runs after this element's items. Every InputControlButtonImage default in the whole
            // array, not only this element's, copies the Color value from the InputControlFont
            // default with the same ElementName. Since this method runs once per old element,
            // earlier pairs are copied again each time. Image entries without a matching font
            // entry keep their color.
            foreach (var buttonImageAppearance in m_PresentationData.DefaultItemAppearances.Where(a => a.ItemAppearanceType == ItemAppearanceType.InputControlButtonImage))
            {
                var elemName = buttonImageAppearance.ElementName;
                var fontAppearance = m_PresentationData.DefaultItemAppearances.FirstOrDefault(a => a.ElementName == elemName && a.ItemAppearanceType == ItemAppearanceType.InputControlFont);
                if (fontAppearance != null)
                {
                    var fontForegroundColor = GetAppearanceProperty(fontAppearance, AppearancePropertyType_1_28.ForegroundColor);
                    SetAppearanceProperty(buttonImageAppearance, AppearancePropertyType_1_28.ForegroundColor, fontForegroundColor);
                }
            }
        }

        /// <summary>
        /// Upgrades each view and each view frame itself, then its element tree. A null Views or
        /// ViewFrames array is skipped.
        /// </summary>
        private void UpgradeAllDesignerObjects()
        {
            foreach (var view in m_PresentationData.Views ?? new ViewDescription[0])
            {
                UpgradeDesignerObject(view);
                UpgradeLayoutPanelElementRecursive(view.ViewElements);
            }
            foreach (var viewFrame in m_PresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                UpgradeDesignerObject(viewFrame);
                UpgradeLayoutPanelElementRecursive(viewFrame.ViewFrameElements);
            }
        }

        /// <summary>
        /// Depth-first walk over layout elements. A template element is upgraded together with its
        /// ControlPanelDescription, which is reached only through the template and must be non-null
        /// here. Other elements recurse only if they are ILayoutElementsContainerDescription. A
        /// null list ends the branch.
        /// </summary>
        private void UpgradeLayoutPanelElementRecursive(IEnumerable<ILayoutPanelElementDescription> elements)
        {
            if (elements != null)
            {
                foreach (ILayoutPanelElementDescription layoutPanelElementDescription in elements)
                {
                    StatusTemplateElementDescription statusTemplateElementDescription = layoutPanelElementDescription as StatusTemplateElementDescription;
                    if (statusTemplateElementDescription != null)
                    {
                        UpgradeDesignerObject(statusTemplateElementDescription);
                        UpgradeDesignerObject(statusTemplateElementDescription.ControlPanelDescription);
                        UpgradeLayoutPanelElementRecursive(statusTemplateElementDescription.ControlPanelDescription.LayoutElements);
                    }
                    else
                    {
                        UpgradeDesignerObject(layoutPanelElementDescription);
                        ILayoutElementsContainerDescription layoutElementsContainerDescription = layoutPanelElementDescription as ILayoutElementsContainerDescription;
                        if (layoutElementsContainerDescription != null)
                        {
                            UpgradeLayoutPanelElementRecursive(layoutElementsContainerDescription.LayoutElements);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts one view, frame, panel or element. The name from GetElementName drives every
        /// later step. It is stamped on the object and on all its existing appearances before any
        /// GetOrCreateAppearanceDescription call. Those lookups match on ElementName, so entries
        /// still tagged with another name would be missed and duplicates appended.
        /// </summary>
        private void UpgradeDesignerObject(object designerObject)
        {
            //Panels and elements
            string designerElementName = GetElementName(designerObject);
            ILayoutPanelElementDescription layoutPanelElementDescription = designerObject as ILayoutPanelElementDescription;
            if (layoutPanelElementDescription != null)
            {
                layoutPanelElementDescription.AppearanceElementName = designerElementName;
            }
            // Retags the object's own ItemAppearances. The array must be non-null here, and
            // GetAppearanceDescriptions throws NotSupportedException for types it does not handle.
            foreach (var itemApperanaceDescription in GetAppearanceDescriptions(designerObject))
            {
                itemApperanaceDescription.ElementName = designerElementName;
            }

            ApplyOuterMargin(designerObject);


            // Throws KeyNotFoundException if the provider has no element with the derived name.
            var appearanceElement = m_AllAppearanceElementsDictionary[designerElementName];
            // Image parts are filled before the per-item loop. For item types that contain but do
            // not start with "Image", ApplyAppearanceAlignment below can still overwrite the
            // alignments copied here.
            AddImageAppearance(designerObject, appearanceElement, designerElementName);

            // Each 1.28 item of the element may receive a border built from the old
            // BorderDescription and alignments from the old settings. Both helpers return early
            // for the item types they skip.
            foreach (var itemDescription in appearanceElement.Items)
            {
                ApplyAppearanceBorder(designerObject, designerElementName, itemDescription);
                ApplyAppearanceAlignment(designerObject, itemDescription, designerElementName);
            }

            //Element specific
            var imageElementDeesription = designerObject as StatusImageElementDescription;
            if (imageElementDeesription != null)
            {
                // A standalone image takes its vertical image alignment from the old border
                // content alignment. Without an old border the value stays as it was.
                var oldBorderDescription = GetOldBorderDescription(designerObject);
                if (oldBorderDescription != null)
                {
                    imageElementDeesription.VerticalImageAlignment = oldBorderDescription.VerticalBorderContentAlignment;
                }
            }
            var buttonElementDescription = designerObject as StatusButtonElementDescription;
            if (buttonElementDescription != null)
            {
                // Old highlighted and pressed text-state fonts and colors move to the
                // image-text-state entries. The button type is then reset to Normal, and the old
                // pressed and released data point settings become UserEventActions.
                TransferHeaderTextStateAppearance(designerObject, designerElementName, ItemAppearanceType.ButtonTextHighlightedTextState, ItemAppearanceType.ButtonTextHighlightedImageTextState);
                TransferHeaderTextStateAppearance(designerObject, designerElementName, ItemAppearanceType.ButtonTextPressedTextState, ItemAppearanceType.ButtonTextPressedImageTextState);
                buttonElementDescription.ButtonType = ButtonType.Normal;
                UpgradeUserEventType(buttonElementDescription);

                // Creates the body text entry with Center vertical alignment. For a button whose
                // text mode is not Differed, TransferBodyContentAlignment at the end of this
                // method writes this same entry again.
                var newAppearance = GetOrCreateAppearanceDescription(designerObject, ItemAppearanceType.ButtonTextImageTextStateBodyText, designerElementName);
                SetAppearanceProperty(newAppearance, AppearancePropertyType_1_28.VerticalAlignment, VerticalAlignmentType.Center);
            }
            var viewReferenceElementDescription = designerObject as ViewReferenceDescription;
            if (viewReferenceElementDescription != null)
            {
                // View reference link states map onto the button image-text states, and the link's
                // underline flag is written to both. The second call's result decides whether the
                // body text entry gets Bottom alignment.
                TransferHeaderTextStateAppearance(designerObject, designerElementName, ItemAppearanceType.ViewHyperlinkTextState, ItemAppearanceType.ButtonTextHighlightedImageTextState);
                TransferHeaderTextStateAppearance(designerObject, designerElementName, ItemAppearanceType.ViewHyperlinkHighlightedTextState, ItemAppearanceType.ButtonTextPressedImageTextState);
                TransferIsUnderlined(designerObject, ItemAppearanceType.ButtonTextHighlightedImageTextState, designerElementName);
                if (TransferIsUnderlined(designerObject, ItemAppearanceType.ButtonTextPressedImageTextState, designerElementName))
                {
                    SetAppearanceProperty(designerObject, ItemAppearanceType.ButtonTextImageTextStateBodyText, designerElementName, AppearancePropertyType_1_28.VerticalAlignment, VerticalAlignmentType.Bottom);
                }
            }
            if (designerObject is StatusHyperlinkElementDescription)
            {
                // A hyperlink's underline flag goes to its actual-value entry; when it is
                // underlined, that entry also gets Bottom alignment.
                if (TransferIsUnderlined(designerObject, ItemAppearanceType.StatusElementActualValueTextState, designerElementName))
                {
                    SetAppearanceProperty(designerObject, ItemAppearanceType.StatusElementActualValueTextState, designerElementName, AppearancePropertyType_1_28.VerticalAlignment, VerticalAlignmentType.Bottom);
                }
            }

            var controlPanelDescription = designerObject as StatusControlPanelDescription;
            if (controlPanelDescription != null)
            {
                // Control panels get their apply-button flags from their direct control children
                // and a command-button border taken from the old send-button margins.
                SetApplyButtonProperties(controlPanelDescription);
                ApplyTextCommandButtonAppearanceBorder(controlPanelDescription, designerElementName);
            }

            //Only display element specific
            var statusDisplayElementDescription = designerObject as StatusDisplayElementDescription;
            if (statusDisplayElementDescription != null)
            {
                // Column bar conversion runs before the width transfer and the fixed defaults
                // below. It replaces the value range and format, and moves the actual-value font
                // to template entries.
                UpgradeColumnBarDisplay(statusDisplayElementDescription);
                TransferRelativeValueWidthInPercentage(statusDisplayElementDescription, designerElementName);
                //New defaults
                SetAppearanceProperty(designerObject, ItemAppearanceType.StatusElementImageTextState2ImageTwo, designerElementName, AppearancePropertyType_1_28.Orientation, OrientationType.None);
                SetAppearanceProperty(designerObject, ItemAppearanceType.StatusElementImageTextState2ImageHeader2, designerElementName, AppearancePropertyType_1_28.VerticalAlignment, VerticalAlignmentType.Center);
                SetAppearanceProperty(designerObject, ItemAppearanceType.StatusElementImageTextState3ImageFour, designerElementName, AppearancePropertyType_1_28.VerticalAlignment, VerticalAlignmentType.Center);
            }

            //Only control specific
            var statusControlElementDescription = designerObject as StatusControlElementDescription;
            if (statusControlElementDescription != null)
            {
                // Slider fonts move to template entries, and slider, duration and numeric inputs
                // get a ValueRange. The two-image state gets Horizontal orientation, and drop-down
                // and date-time inputs also copy their font color to the button image entry.
                UpgradeSimpleSliderInput(statusControlElementDescription);
                UpgradeControlInputValueRange(statusControlElementDescription);
                SetAppearanceProperty(designerObject, ItemAppearanceType.StatusElementImageTextState2ImageTwo, designerElementName, AppearancePropertyType_1_28.Orientation, OrientationType.Horizontal);
                if (designerElementName == "DropDownListInput" || designerElementName == "DateTimeInput")
                {
                    UpgradeDropDownButton(statusControlElementDescription, designerElementName);
                }
            }

            //screeng groups
            if (IsScreenGroupAwareContainer(designerObject))
            {
                // Only views and view frames pass this check; their inner margin is copied to each
                // of their screen group containers.
                ApplyScreenGroupAwareContainerPadding(designerObject);
            }
            //Body content alignmnets
            if (IsWithImageAndTextContent(designerObject))
            {
                // Runs last for view references, hyperlinks and buttons, so its horizontal and
                // vertical values replace any set earlier on the same target entry.
                TransferBodyContentAlignment((ILayoutPanelElementDescription)designerObject);
            }

        }

        /// <summary>
        /// True for the three types whose body content TransferBodyContentAlignment knows how to
        /// place. The is checks also accept subclasses.
        /// </summary>
        private bool IsWithImageAndTextContent(object designerObject)
        {
            if (designerObject is ViewReferenceDescription || designerObject is StatusHyperlinkElementDescription || designerObject is StatusButtonElementDescription)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Slider, duration and numeric inputs get a new NumericMinMaxDescription built from the
        /// old string bounds, the min/max type and the min/max data points. Any existing ValueRange
        /// is replaced. Other input types keep theirs.
        /// </summary>
        private void UpgradeControlInputValueRange(StatusControlElementDescription controlElementDescription)
        {
            var controlValueType = controlElementDescription.InputValueDescription.InputType;
            if (controlValueType == ControlElementInputType.SimpleSlider ||
                controlValueType == ControlElementInputType.Duration ||
                controlValueType == ControlElementInputType.Numeric)
            {
                controlElementDescription.InputValueDescription.ValueRange = new NumericMinMaxDescription()
                {
                    MinMaxType = controlElementDescription.InputValueDescription.MinMaxType,
                    MinValue = GetDouble(controlElementDescription.InputValueDescription.MinValue, controlValueType == ControlElementInputType.SimpleSlider),
                    MaxValue = GetDouble(controlElementDescription.InputValueDescription.MaxValue, controlValueType == ControlElementInputType.SimpleSlider),
                    MinDataPoint = controlElementDescription.InputValueDescription.MinDataPoint,
                    MaxDataPoint = controlElementDescription.InputValueDescription.MaxDataPoint,
                };
            }
        }

        /// <summary>
        /// Parses one old bound with the invariant culture; the parameter serves both the min and
        /// the max bound. Null or empty gives 0 when useZeroIfNull is set (sliders) and null
        /// otherwise, and any parse failure gives 0. Examples: "" for a slider → 0, "" for a
        /// numeric input → null, "2.5" → 2.5, "abc" → 0.
        /// </summary>
        private double? GetDouble(string minValue, bool useZeroIfNull)
        {
            if (string.IsNullOrEmpty(minValue))
            {
                if (useZeroIfNull)
                {
                    return 0;
                }
                return null;
            }
            try
            {
                return double.Parse(minValue, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads IsContentUnderlined from a view reference or hyperlink, and uses false for any
        /// other type. It writes the flag to the entry of the given type, creating the entry if
        /// needed even when the flag is false. It returns the flag so callers can choose a vertical
        /// alignment.
        /// </summary>
        private static bool TransferIsUnderlined(object designerObject, ItemAppearanceType apperanceType, string elementName)
        {
            bool isUnderlined;
            var viewReference = designerObject as ViewReferenceDescription;
            if (viewReference != null)
            {
                isUnderlined = viewReference.IsContentUnderlined;
            }
            else
            {
                var hyperlink = designerObject as StatusHyperlinkElementDescription;
                if (hyperlink != null)
                {
                    isUnderlined = hyperlink.IsContentUnderlined;
                }
                else
                {
                    isUnderlined = false;
                }
            }

            var imageDesciption = GetOrCreateAppearanceDescription(designerObject, apperanceType, elementName);
            imageDesciption.IsUnderlined = isUnderlined;
            return isUnderlined;

        }

        /// <summary>
        /// Turns the old pressed and released data point settings into UserEventActions. The
        /// alive-trigger settings go only with the pressed action.
        /// </summary>
        private static void UpgradeUserEventType(StatusButtonElementDescription buttonElementDescription)
        {
            var actions = new List<UserEventActionDescription>();
            var pressedAction = new UserEventActionDescription()
            {
                UserEventType = UserEventType.Pressed,
                ActionType = UserEventActionType.SetDataPoint,
                DataPointSetValue = buttonElementDescription.PressedAction,
                IsAliveTriggerEnabled = buttonElementDescription.IsAliveTriggerEnabled,
                AliveTriggerDataPointSetValue = buttonElementDescription.AliveTrigger,
                AliveTriggerTimeInMilliseconds = buttonElementDescription.AliveTriggerTimeInMilliseconds,
            };
            // An action is kept only when its DataPointSetValue names a data point. A null
            // DataPointSetValue counts as empty through the ?. operator.
            if (!string.IsNullOrEmpty(pressedAction.DataPointSetValue?.DataPoint))
            {
                actions.Add(pressedAction);
            }
            var releasedAction = new UserEventActionDescription()
            {
                UserEventType = UserEventType.Released,
                ActionType = UserEventActionType.SetDataPoint,
                DataPointSetValue = buttonElementDescription.ReleasedAction
            };
            if (!string.IsNullOrEmpty(releasedAction.DataPointSetValue?.DataPoint))
            {
                actions.Add(releasedAction);
            }
            // Replaces any previous UserEventActions. With neither action configured, the result
            // is an empty array, not null.
            buttonElementDescription.UserEventActions = actions.ToArray();

        }

        /// <summary>
        /// Copies font style, size and foreground color from the first entry of sourceType, matched
        /// by type only, into this element's destinationType entry. The ForegroundColor object is
        /// assigned by reference, so both entries share it. The source entry is kept. If no source
        /// entry exists, nothing is created.
        /// </summary>
        private void TransferHeaderTextStateAppearance(object designerObject, string elementName, ItemAppearanceType sourceType, ItemAppearanceType destinationType)
        {
            var oldAppearance = GetAppearanceOrNull(designerObject, sourceType);
            if (oldAppearance == null)
            {
                return;
            }
            var newAppearance = GetOrCreateAppearanceDescription(designerObject, destinationType, elementName);
            newAppearance.FontStyleType = oldAppearance.FontStyleType;
            newAppearance.FontSize = oldAppearance.FontSize;
            newAppearance.ForegroundColor = oldAppearance.ForegroundColor;
        }

        /// <summary>
        /// Writes old alignment settings into the entry for one 1.28 item. Vertical alignment comes
        /// from the old border; horizontal alignment comes from the item default or the object's
        /// text description.
        /// </summary>
        private void ApplyAppearanceAlignment(object designerObject, AppearanceItem128 itemDescription, string elementName)
        {

            if (itemDescription.ItemAppearanceType.StartsWith("Image"))
            {
                //Disable
                return;
            }
            if (itemDescription.ItemAppearanceType == "Entry")
            {
                //We always use border for entry description
                return;
            }

            // Items that list neither alignment property need no entry, so none is created for
            // them.
            bool hasAlignment = (itemDescription.HasProperty("VerticalAlignment") || itemDescription.HasProperty("HorizontalAlignment"));
            if (!hasAlignment)
            {
                return;
            }

            // The entry is created even if the loop below sets nothing, for example when only
            // VerticalAlignment is listed and the object has no old border.
            var newAppearance = GetOrCreateAppearanceDescription(designerObject, itemDescription.GetItemAppearanceType(), elementName);
            var oldBorder = GetOldBorderDescription(designerObject);


            //Check only single-dimensional alignement properties, as new appearances are applied in a slightly different way.
            foreach (var property in itemDescription.Properties)
            {
                // Vertical alignment copies the old border content alignment and is skipped when
                // there is no old border.
                if (property.GetAppearancePropertyType() == AppearancePropertyType_1_28.VerticalAlignment && oldBorder != null)
                {
                    newAppearance.VerticalAlignment = oldBorder.VerticalBorderContentAlignment;
                }
                if (property.GetAppearancePropertyType() == AppearancePropertyType_1_28.HorizontalAlignment)
                {
                    // Horizontal alignment starts from the item's 1.28 default. A display
                    // element's actual-value entry takes it from StatusTextDescription. Otherwise,
                    // any object with a property named TextDescription, found by reflection,
                    // supplies it. That property's value is cast to
                    // StatusImageLabelTextDescription, so it must be of that type and non-null.
                    var val = (HorizontalAlignmentType)PresentationAppearanceUtilities.GetPresentationValue(property.DefaultValue, AppearancePropertyType_1_28.HorizontalAlignment);
                    var displayElementDescription = designerObject as StatusDisplayElementDescription;
                    if (displayElementDescription != null && itemDescription.GetItemAppearanceType() == ItemAppearanceType.StatusElementActualValueTextState)
                    {
                        val = displayElementDescription.StatusTextDescription.HorizontalAlignment;
                    }
                    else
                    {
                        var prop = designerObject.GetType().GetProperty("TextDescription");
                        if (prop != null)
                        {
                            val = ((StatusImageLabelTextDescription)prop.GetValue(designerObject)).HorizontalAlignment;
                        }
                    }

                    newAppearance.HorizontalAlignment = val;
                }
            }
        }

        /// <summary>
        /// Converts the old BorderDescription into a Border part for one item. Text, entry,
        /// sub-button, slider and input-lock items are skipped.
        /// </summary>
        private void ApplyAppearanceBorder(object designerObject, string elementName, AppearanceItem128 itemDescription)
        {
            var itemApp = itemDescription.ItemAppearanceType;
            if (itemApp == "Text" ||
                itemApp == "Entry" ||
                AppearanceUtilities.IsSubButton(itemApp) ||
                itemApp == "SimpleSlider" ||
                itemApp == "ControlInputLock")
            {
                return;
            }

            // Only items that list at least one property accepted by
            // AppearanceUtilities.IsBorderAppearanceProperty are handled.
            bool hasBorderProperty = false;
            foreach (var property in itemDescription.Properties)
            {
                if (AppearanceUtilities.IsBorderAppearanceProperty(property.Name))
                {
                    hasBorderProperty = true;
                    break;
                }
            }
            if (!hasBorderProperty)
            {
                return;
            }

            var oldBorder = GetOldBorderDescription(designerObject);
            // The entry is created even when there is no old border; in that case it stays without
            // a Border part.
            var newAppearance = GetOrCreateAppearanceDescription(designerObject, itemDescription.GetItemAppearanceType(), elementName);

            if (oldBorder != null)
            {
                // A fresh Border replaces any existing one. Old per-side visibility becomes flags,
                // the single old corner radius becomes four equal corners, and the old inner
                // margins become the border margin. Auto corner radius is switched off.
                newAppearance.Border = new BorderAppearanceDescription();
                newAppearance.Border.BorderPositionOptions = GetBorderPositionOptions(oldBorder);
                newAppearance.Border.CornerRadius = GetCornerRadiusDescription(oldBorder.BorderCornerRadius);
                newAppearance.Border.StrokeThickness = oldBorder.BorderStrokeWidth;

                //do not round automatically
                newAppearance.Border.IsAutoCornerRadiusEnabled = false;

                newAppearance.Border.Margin = new MarginDescription()
                {
                    Left = oldBorder.InnerLeftMargin,
                    Top = oldBorder.InnerTopMargin,
                    Right = oldBorder.InnerRightMargin,
                    Bottom = oldBorder.InnerBottomMargin,
                };
            }
        }

        /// <summary>
        /// Spreads one radius over all four corners; for example, 6 gives TopLeft, TopRight,
        /// BottomRight and BottomLeft all equal to 6.
        /// </summary>
        private CornerRadiusDescription GetCornerRadiusDescription(double cornerRadius)
        {
            return new CornerRadiusDescription()
            {
                TopLeft = cornerRadius,
                TopRight = cornerRadius,
                BottomRight = cornerRadius,
                BottomLeft = cornerRadius,
            };

        }

        /// <summary>
        /// Folds the five old visibility booleans into flags, starting from None; the title border
        /// maps to Middle. Example: left and bottom visible, the rest hidden → Left | Bottom. All
        /// hidden → None.
        /// </summary>
        private BorderPositionOptions GetBorderPositionOptions(BorderDescription oldBorder)
        {
            BorderPositionOptions options = BorderPositionOptions.None;
            if (oldBorder.IsLeftBorderVisible)
            {
                options |= BorderPositionOptions.Left;
            }
            if (oldBorder.IsTopBorderVisible)
            {
                options |= BorderPositionOptions.Top;
            }
            if (oldBorder.IsRightBorderVisible)
            {
                options |= BorderPositionOptions.Right;
            }
            if (oldBorder.IsBottomBorderVisible)
            {
                options |= BorderPositionOptions.Bottom;
            }
            if (oldBorder.IsTitleBorderVisible)
            {
                options |= BorderPositionOptions.Middle;
            }

            return options;

        }

        /// <summary>
        /// For buttons, hyperlinks, display elements and view references, gives each image-related
        /// item of the element an Image part. The part is filled from the object's old
        /// ImageDescription.
        /// </summary>
        private void AddImageAppearance(object designerObject, AppearanceElement128 appearanceElement, string elementName)
        {
            var allowedDesignerObjects = new[] {
                typeof(StatusButtonElementDescription),
                typeof(StatusHyperlinkElementDescription),
                typeof(StatusDisplayElementDescription),
            typeof(ViewReferenceDescription)};

            // Uses exact type comparison, so subclasses of the four listed types are skipped.
            if (!allowedDesignerObjects.Contains(designerObject.GetType()))
            {
                return;
            }

            foreach (var itemDescription in appearanceElement.Items)
            {
                // Uses Contains, not StartsWith, so any item type with "Image" anywhere in its
                // name gets an image part.
                if (itemDescription.ItemAppearanceType.Contains("Image"))
                {
                    var imageDesciption = GetOrCreateAppearanceDescription(designerObject, itemDescription.GetItemAppearanceType(), elementName);
                    // Any existing Image part is replaced by an empty one. Without an old
                    // ImageDescription it stays empty.
                    imageDesciption.Image = new ImageAppearanceDescription();

                    StatusImageLabelImageDescription imageDescription = null;
                    var buttonElementDescription = designerObject as StatusButtonElementDescription;
                    //Transfer properties
                    if (buttonElementDescription != null)
                    {
                        imageDescription = buttonElementDescription.ImageDescription;
                    }
                    var hyperlinkDescription = designerObject as StatusHyperlinkElementDescription;
                    if (hyperlinkDescription != null)
                    {
                        imageDescription = hyperlinkDescription.ImageDescription;
                    }
                    var statusHyperlinkElementDescription = designerObject as StatusDisplayElementDescription;
                    if (statusHyperlinkElementDescription != null)
                    {
                        imageDescription = statusHyperlinkElementDescription.ImageDescription;
                    }
                    var viewHyperlinkElementDescription = designerObject as ViewReferenceDescription;
                    if (viewHyperlinkElementDescription != null)
                    {
                        imageDescription = viewHyperlinkElementDescription.ImageDescription;
                    }

                    // Position, size and text-image distance go into the Image part, while the
                    // image alignments are set on the entry itself.
                    if (imageDescription != null)
                    {
                        imageDesciption.Image.Position = imageDescription.ImagePosition;
                        imageDesciption.Image.Width = imageDescription.Width;
                        imageDesciption.Image.Height = imageDescription.Height;
                        imageDesciption.Image.Distance = imageDescription.DistanceBetweenTextAndImage;
                        imageDesciption.VerticalAlignment = imageDescription.VerticalImageAlignment;
                        imageDesciption.HorizontalAlignment = imageDescription.HorizontalImageAlignment;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the old outer margins from BorderDescription onto the layout element description
        /// and onto each screen group element's layout description. Non-layout objects are ignored.
        /// </summary>
        private static void ApplyOuterMargin(object designerObject)
        {
            var layoutElementDescription = designerObject as ILayoutPanelElementDescription;
            if (layoutElementDescription != null)
            {
                // One MarginDescription instance is assigned to the element and to every screen
                // group element, so they share it. BorderDescription must be non-null here, and
                // each screen group element needs a LayoutElementDescription.
                var marginPadding = new MarginDescription()
                {
                    Left = layoutElementDescription.BorderDescription.OuterLeftMargin,
                    Top = layoutElementDescription.BorderDescription.OuterTopMargin,
                    Right = layoutElementDescription.BorderDescription.OuterRightMargin,
                    Bottom = layoutElementDescription.BorderDescription.OuterBottomMargin,
                };

                if (layoutElementDescription.LayoutElementDescription != null)
                {
                    layoutElementDescription.LayoutElementDescription.OuterMargin = marginPadding;
                }

                if (layoutElementDescription.ScreenGroupElements != null)
                {
                    foreach (var screenGroupElement in layoutElementDescription.ScreenGroupElements)
                    {
                        screenGroupElement.LayoutElementDescription.OuterMargin = marginPadding;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ItemAppearances array of a view, view frame or layout panel element, which
        /// may be null.
        /// </summary>
        private static ItemAppearanceDescription[] GetAppearanceDescriptions(object designerObject)
        {
            var viewDescription = designerObject as ViewDescription;
            if (viewDescription != null)
            {
                return viewDescription.ItemAppearances;
            }
            var viewFrameDescription = designerObject as ViewFrameDescription;
            if (viewFrameDescription != null)
            {
                return viewFrameDescription.ItemAppearances;
            }
            var layoutPanelElementDescription = designerObject as ILayoutPanelElementDescription;
            if (layoutPanelElementDescription != null)
            {
                return layoutPanelElementDescription.ItemAppearances;
            }
            // Any other type throws NotSupportedException. GetOrCreateAppearanceDescription and
            // GetAppearanceOrNull rely on this dispatch, and SetAppearanceDescriptions has to
            // accept the same types.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes a rebuilt ItemAppearances array back to the same three kinds of object.
        /// GetOrCreateAppearanceDescription needs this because arrays are replaced rather than
        /// grown.
        /// </summary>
        private static void SetAppearanceDescriptions(object designerObject, ItemAppearanceDescription[] appearanceDescriptions)
        {
            var viewDescription = designerObject as ViewDescription;
            if (viewDescription != null)
            {
                viewDescription.ItemAppearances = appearanceDescriptions;
                return;
            }
            var viewFrameDescription = designerObject as ViewFrameDescription;
            if (viewFrameDescription != null)
            {
                viewFrameDescription.ItemAppearances = appearanceDescriptions;
                return;
            }
            var layoutPanelElementDescription = designerObject as ILayoutPanelElementDescription;
            if (layoutPanelElementDescription != null)
            {
                layoutPanelElementDescription.ItemAppearances = appearanceDescriptions;
                return;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds or creates the entry for this object, type and element name, then writes one
        /// property into it.
        /// </summary>
        private static void SetAppearanceProperty(object designerObject, ItemAppearanceType itemAppearanceType, string elementName, AppearancePropertyType_1_28 propertyType, object newValue)
        {
            var newAppearanceDescription = GetOrCreateAppearanceDescription(designerObject, itemAppearanceType, elementName);
            SetAppearanceProperty(newAppearanceDescription, propertyType, newValue);
        }

        /// <summary>
        /// Resolves which object holds the property, creating a missing nested part, and the
        /// matching PropertyInfo, then writes by reflection. The value must already suit the
        /// property's type, which is why callers pass results of GetPresentationValue or typed
        /// literals. Otherwise PropertyInfo.SetValue throws ArgumentException.
        /// </summary>
        private static void SetAppearanceProperty(ItemAppearanceDescription newAppearanceDescription, AppearancePropertyType_1_28 propertyType, object defaultValue)
        {
            var ownerObject = GetAppearancePropertyOwnerObject(newAppearanceDescription, propertyType);
            var propertyInfo = GetPropertyInfo(propertyType);
            propertyInfo.SetValue(ownerObject, defaultValue);
        }

        /// <summary>
        /// Reads through the same owner and PropertyInfo mapping. For the color types this returns
        /// the Color value inside the ColorAppearanceDescription, not the description itself.
        /// </summary>
        private static object GetAppearanceProperty(ItemAppearanceDescription newAppearanceDescription, AppearancePropertyType_1_28 propertyType)
        {
            var ownerObject = GetAppearancePropertyOwnerObject(newAppearanceDescription, propertyType, false);
            var value = GetPropertyInfo(propertyType).GetValue(ownerObject);
            return value;
        }

        /// <summary>
        /// Maps a property type to the object holding it. The three color types go to their own
        /// color part, border settings to Border, image settings to Image, orientation settings to
        /// Orientation, and alignment, font and underline settings to the entry itself. It must
        /// stay paired with GetPropertyInfo: ImageWidth resolves to the Image part here and to
        /// ImageAppearanceDescription.Width there. Unlisted values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static object GetAppearancePropertyOwnerObject(ItemAppearanceDescription appearanceDescription, AppearancePropertyType_1_28 propertyType, bool createIfMissing = true)
        {
            switch (propertyType)
            {
                case AppearancePropertyType_1_28.BackgroundColor:
                    return GetBackgroundColor(appearanceDescription, true);
                case AppearancePropertyType_1_28.BorderColor:
                    return GetBorderColor(appearanceDescription, true);
                case AppearancePropertyType_1_28.StrokeThickness:
                    return GetBorder(appearanceDescription, true);
                case AppearancePropertyType_1_28.CornerRadius:
                    return GetBorder(appearanceDescription, true);
                case AppearancePropertyType_1_28.BorderPositionOptions:
                    return GetBorder(appearanceDescription, true);
                case AppearancePropertyType_1_28.IsAutoCornerRadiusEnabled:
                    return GetBorder(appearanceDescription, true);
                case AppearancePropertyType_1_28.Margin:
                    return GetBorder(appearanceDescription, true);
                case AppearancePropertyType_1_28.VerticalAlignment:
                    return appearanceDescription;
                case AppearancePropertyType_1_28.HorizontalAlignment:
                    return appearanceDescription;
                case AppearancePropertyType_1_28.FontStyleType:
                    return appearanceDescription;
                case AppearancePropertyType_1_28.FontSize:
                    return appearanceDescription;
                case AppearancePropertyType_1_28.ForegroundColor:
                    return GetForegroundColor(appearanceDescription, true);
                case AppearancePropertyType_1_28.IsUnderlined:
                    return appearanceDescription;
                case AppearancePropertyType_1_28.ImageWidth:
                    return GetImage(appearanceDescription, true);
                case AppearancePropertyType_1_28.IsAutoImageWidthEnabled:
                    return GetImage(appearanceDescription, true);
                case AppearancePropertyType_1_28.ImageHeight:
                    return GetImage(appearanceDescription, true);
                case AppearancePropertyType_1_28.ImageDistance:
                    return GetImage(appearanceDescription, true);
                case AppearancePropertyType_1_28.ImagePosition:
                    return GetImage(appearanceDescription, true);
                case AppearancePropertyType_1_28.Orientation:
                    return GetOrientation(appearanceDescription, true);
                case AppearancePropertyType_1_28.OrientationItemExtent:
                    return GetOrientation(appearanceDescription, true);
                default:
                    throw new ArgumentOutOfRangeException(nameof(propertyType), propertyType, null);
            }
        }

        /// <summary>
        /// Creates the Border part when asked and absent, then returns it. The getters below follow
        /// the same pattern for Image, Orientation and the three color parts.
        /// </summary>
        private static BorderAppearanceDescription GetBorder(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Border == null)
            {
                appearanceDescription.Border = new BorderAppearanceDescription();
            }
            return appearanceDescription.Border;
        }

        private static ImageAppearanceDescription GetImage(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Image == null)
            {
                appearanceDescription.Image = new ImageAppearanceDescription();
            }
            return appearanceDescription.Image;
        }

        private static OrientationAppearanceDescription GetOrientation(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Orientation == null)
            {
                appearanceDescription.Orientation = new OrientationAppearanceDescription();
            }
            return appearanceDescription.Orientation;
        }

        private static ColorAppearanceDescription GetForegroundColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.ForegroundColor == null)
            {
                appearanceDescription.ForegroundColor = new ColorAppearanceDescription();
            }
            return appearanceDescription.ForegroundColor;
        }
        private static ColorAppearanceDescription GetBackgroundColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.BackgroundColor == null)
            {
                appearanceDescription.BackgroundColor = new ColorAppearanceDescription();
            }
            return appearanceDescription.BackgroundColor;
        }
        private static ColorAppearanceDescription GetBorderColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.BorderColor == null)
            {
                appearanceDescription.BorderColor = new ColorAppearanceDescription();
            }
            return appearanceDescription.BorderColor;
        }

        /// <summary>
        /// Returns the property on the owner type chosen by GetAppearancePropertyOwnerObject. The
        /// three color types all resolve to ColorAppearanceDescription.Color; which color is
        /// written depends only on the owner object.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(AppearancePropertyType_1_28 propertyType)
        {
            switch (propertyType)
            {
                case AppearancePropertyType_1_28.BackgroundColor:
                    return typeof(ColorAppearanceDescription).GetProperty(nameof(ColorAppearanceDescription.Color));
                case AppearancePropertyType_1_28.BorderColor:
                    return typeof(ColorAppearanceDescription).GetProperty(nameof(ColorAppearanceDescription.Color));
                case AppearancePropertyType_1_28.StrokeThickness:
                    return typeof(BorderAppearanceDescription).GetProperty(nameof(BorderAppearanceDescription.StrokeThickness));
                case AppearancePropertyType_1_28.CornerRadius:
                    return typeof(BorderAppearanceDescription).GetProperty(nameof(BorderAppearanceDescription.CornerRadius));
                case AppearancePropertyType_1_28.BorderPositionOptions:
                    return typeof(BorderAppearanceDescription).GetProperty(nameof(BorderAppearanceDescription.BorderPositionOptions));
                case AppearancePropertyType_1_28.IsAutoCornerRadiusEnabled:
                    return typeof(BorderAppearanceDescription).GetProperty(nameof(BorderAppearanceDescription.IsAutoCornerRadiusEnabled));
                case AppearancePropertyType_1_28.Margin:
                    return typeof(BorderAppearanceDescription).GetProperty(nameof(BorderAppearanceDescription.Margin));
                case AppearancePropertyType_1_28.VerticalAlignment:
                    return typeof(ItemAppearanceDescription).GetProperty(nameof(ItemAppearanceDescription.VerticalAlignment));
                case AppearancePropertyType_1_28.HorizontalAlignment:
                    return typeof(ItemAppearanceDescription).GetProperty(nameof(ItemAppearanceDescription.HorizontalAlignment));
                case AppearancePropertyType_1_28.FontStyleType:
                    return typeof(ItemAppearanceDescription).GetProperty(nameof(ItemAppearanceDescription.FontStyleType));
                case AppearancePropertyType_1_28.FontSize:
                    return typeof(ItemAppearanceDescription).GetProperty(nameof(ItemAppearanceDescription.FontSize));
                case AppearancePropertyType_1_28.ForegroundColor:
                    return typeof(ColorAppearanceDescription).GetProperty(nameof(ColorAppearanceDescription.Color));
                case AppearancePropertyType_1_28.IsUnderlined:
                    return typeof(ItemAppearanceDescription).GetProperty(nameof(ItemAppearanceDescription.IsUnderlined));
                case AppearancePropertyType_1_28.ImageWidth:
                    return typeof(ImageAppearanceDescription).GetProperty(nameof(ImageAppearanceDescription.Width));
                case AppearancePropertyType_1_28.IsAutoImageWidthEnabled:
                    return typeof(ImageAppearanceDescription).GetProperty(nameof(ImageAppearanceDescription.IsAutoImageWidthEnabled));
                case AppearancePropertyType_1_28.ImageHeight:
                    return typeof(ImageAppearanceDescription).GetProperty(nameof(ImageAppearanceDescription.Height));
                case AppearancePropertyType_1_28.ImageDistance:
                    return typeof(ImageAppearanceDescription).GetProperty(nameof(ImageAppearanceDescription.Distance));
                case AppearancePropertyType_1_28.ImagePosition:
                    return typeof(ImageAppearanceDescription).GetProperty(nameof(ImageAppearanceDescription.Position));
                case AppearancePropertyType_1_28.Orientation:
                    return typeof(OrientationAppearanceDescription).GetProperty(nameof(OrientationAppearanceDescription.Orientation));
                case AppearancePropertyType_1_28.OrientationItemExtent:
                    return typeof(OrientationAppearanceDescription).GetProperty(nameof(OrientationAppearanceDescription.ItemExtent));
                default:
                    throw new ArgumentOutOfRangeException(nameof(propertyType), propertyType, null);
            }
        }

        /// <summary>
        /// Copies into a new array with the element appended, treating null input as empty.
        /// Example: null plus x gives [x], and [a] plus x gives [a, x]. Callers must store the
        /// result.
        /// </summary>
        private static T[] AddArrayElement<T>(T[] elements, T newElement)
        {
            var newElements = new List<T>();
            if (elements != null)
            {
                newElements.AddRange(elements);
            }
            newElements.Add(newElement);
            return newElements.ToArray();
        }

        /// <summary>
        /// Returns a new array without the first element that List.Remove finds equal to
        /// removingElement. If nothing matches, the copy is unchanged. A null input yields an empty
        /// array, not null.
        /// </summary>
        private static T[] RemoveArrayElement<T>(T[] elements, T removingElement)
        {
            var newElements = new List<T>();
            if (elements != null)
            {
                newElements.AddRange(elements);
            }
            newElements.Remove(removingElement);
            return newElements.ToArray();
        }

        /// <summary>
        /// Derives the 1.28 appearance element name that keys both
        /// m_AllAppearanceElementsDictionary and the ElementName of appearance entries.
        /// </summary>
        private static string GetElementName(object elementDescription)
        {
            //In v1,28 elementDescription.GetType().BaseType it the way to go, but to be deterministic it is better to use exact type
            var type = elementDescription.GetType();


            // The as casts for control panels, display elements and control elements also match
            // subclasses and are tried first. The remaining checks compare exact types, so other
            // subclasses fall through to NotSupportedException.
            var controlPanelDescription = elementDescription as StatusControlPanelDescription;
            if (controlPanelDescription != null)
            {
                // The panel name follows the layout type; an unknown layout type throws
                // ArgumentOutOfRangeException.
                switch (controlPanelDescription.LayoutContainerDescription.LayoutPanelType)
                {
                    case LayoutPanelType.FlowLayout:
                        return "FlowLayoutPanel";
                    case LayoutPanelType.GridLayout:
                        return "GridLayoutPanel";
                    case LayoutPanelType.AbsoluteLayout:
                        return "AbsoluteLayoutPanel";
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            }
            if (type == typeof(ChartPanelDescription))
            {
                return "ChartPanel";
            }


            var statusDisplayElementDescription = elementDescription as StatusDisplayElementDescription;
            if (statusDisplayElementDescription != null)
            {
                // Text and OnOffState share TextDisplay, and Duration shares NumericDisplay.
                // Unlisted display types also fall back to TextDisplay.
                switch (statusDisplayElementDescription.StatusTextDescription.DisplayType)
                {
                    case StatusElementDisplayType.Text:
                    case StatusElementDisplayType.OnOffState:
                        return "TextDisplay";
                    case StatusElementDisplayType.ColumnBar:
                        return "ColumnBarDisplay";
                    case StatusElementDisplayType.Numeric:
                        return "NumericDisplay";
                    case StatusElementDisplayType.DateTime:
                        return "DateTimeDisplay";
                    case StatusElementDisplayType.Duration:
                        return "NumericDisplay";
                    default:
                        return "TextDisplay";
                }
            }

            var controlElementDescription = elementDescription as StatusControlElementDescription;
            if (controlElementDescription != null)
            {

                // TimerValue and EnumValue both map to DropDownListInput. Duration and any other
                // unlisted input type fall back to NumericInput.
                switch (controlElementDescription.InputValueDescription.InputType)
                {
                    case ControlElementInputType.Numeric:
                        return "NumericInput";
                    case ControlElementInputType.Text:
                        return "TextInput";
                    case ControlElementInputType.DateTime:
                        return "DateTimeInput";
                    case ControlElementInputType.TimerValue:
                        return "DropDownListInput";
                    case ControlElementInputType.EnumValue:
                        return "DropDownListInput";
                    case ControlElementInputType.SimpleSlider:
                        return "SimpleSliderInput";
                    default:
                        return "NumericInput";
                }
            }

            if (type == typeof(StatusButtonElementDescription))
            {
                return "ControlButton";
            }
            if (type == typeof(ViewDescription))
            {
                return "View";
            }
            if (type == typeof(ViewFrameDescription))
            {
                return "ViewFrame";
            }
            if (type == typeof(ViewPlaceHolderElementDescription))
            {
                return "ViewPlaceHolder";
            }
            if (type == typeof(StatusTemplateElementDescription))
            {
                return "TemplateElement";
            }
            if (type == typeof(MessageListPanelDescription))
            {
                return "MessageListPanel";
            }
            if (type == typeof(ViewReferenceDescription))
            {
                return "ViewReference";
            }
            if (type == typeof(StatusHyperlinkElementDescription))
            {
                return "Hyperlink";
            }
            if (type == typeof(StatusImageElementDescription))
            {
                return "Image";
            }
            throw new NotSupportedException("Unknown element");
        }

        /// <summary>
        /// Finds the entry that has both this type and this element name; otherwise appends a new
        /// one and writes the grown array back. Example: if the only entry of this type is tagged
        /// with another element name, a second entry is added instead of reusing it.
        /// </summary>
        private static ItemAppearanceDescription GetOrCreateAppearanceDescription(object designerObject, ItemAppearanceType itemAppearanceType, string elementName)
        {
            var itemAppearanceDescription = GetAppearanceDescriptions(designerObject).FirstOrDefault(
                a => a.ItemAppearanceType == itemAppearanceType && a.ElementName == elementName);

            if (itemAppearanceDescription != null)
            {
                return itemAppearanceDescription;
            }


            var newAppearanceDescription = new ItemAppearanceDescription()
            {
                ElementName = elementName,
                ItemAppearanceType = itemAppearanceType
            };
            SetAppearanceDescriptions(designerObject, AddArrayElement(GetAppearanceDescriptions(designerObject), newAppearanceDescription));
            return newAppearanceDescription;
        }

        /// <summary>
        /// Returns the old BorderDescription of panels, status elements and view references, and
        /// null for any other type. Callers treat null as having no old border settings.
        /// </summary>
        private static BorderDescription GetOldBorderDescription(object displayObject)
        {
            var panelBaseDescription = displayObject as PanelBaseDescription;
            if (panelBaseDescription != null)
            {
                return panelBaseDescription.BorderDescription;
            }
            var statusBaseElementDescription = displayObject as StatusBaseElementDescription;
            if (statusBaseElementDescription != null)
            {
                return statusBaseElementDescription.BorderDescription;
            }
            var viewReferenceDescription = displayObject as ViewReferenceDescription;
            if (viewReferenceDescription != null)
            {
                return viewReferenceDescription.BorderDescription;
            }
            return null;
        }

        /// <summary>
        /// Matches on type only, ignoring ElementName, and returns the first hit. Returns null when
        /// the array is null or nothing matches.
        /// </summary>
        private static ItemAppearanceDescription GetAppearanceOrNull(object designerObject, ItemAppearanceType itemAppearanceType)
        {
            var itemApperanaceDescriptions = GetAppearanceDescriptions(designerObject);
            if (itemApperanaceDescriptions != null)
            {
                return itemApperanaceDescriptions.FirstOrDefault(a => a.ItemAppearanceType == itemAppearanceType);
            }
            return null;
        }

        /// <summary>
        /// Derives two panel flags from its direct control children only; nested panels are not
        /// searched. Both start true and are cleared by any child whose current value is shown or
        /// whose entered value is not initialized. A null or empty list leaves both true.
        /// </summary>
        private void SetApplyButtonProperties(StatusControlPanelDescription controlPanelDescription)
        {
            bool areInputElementsInitialized = true;
            bool areInputElementCurrentValuesHidden = true;
            if (controlPanelDescription.LayoutElements != null)
            {
                foreach (var layoutElement in controlPanelDescription.LayoutElements)
                {
                    var controlDescription = layoutElement as StatusControlElementDescription;
                    if (controlDescription != null)
                    {
                        if (!controlDescription.InputValueDescription.IsCurrentValueHidden)
                        {
                            areInputElementCurrentValuesHidden = false;
                        }
                        if (!controlDescription.IsEnteredValueInitialized)
                        {
                            areInputElementsInitialized = false;
                        }
                    }
                }
            }
            controlPanelDescription.AreInputElementsInitialized = areInputElementsInitialized;
            controlPanelDescription.AreInputElementCurrentValuesHidden = areInputElementCurrentValuesHidden;
        }

        /// <summary>
        /// Writes fixed border values into the panel's command-button entry: four-unit stroke,
        /// square corners and all five positions. The margin is taken from the old send-button
        /// margins.
        /// </summary>
        private static void ApplyTextCommandButtonAppearanceBorder(StatusControlPanelDescription controlPanelDescription, string elementName)
        {
            var newAppearanceDescription = GetOrCreateAppearanceDescription(controlPanelDescription, ItemAppearanceType.ControlPanelCommandButton, elementName);
            //Apply old defaults
            SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.StrokeThickness, 4.0);
            SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.CornerRadius, new CornerRadiusDescription()
            {
                BottomLeft = 0.0,
                BottomRight = 0.0,
                TopLeft = 0.0,
                TopRight = 0.0
            });

            SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.BorderPositionOptions,
                BorderPositionOptions.Top | BorderPositionOptions.Right | BorderPositionOptions.Bottom | BorderPositionOptions.Left | BorderPositionOptions.Middle);

            SetAppearanceProperty(newAppearanceDescription, AppearancePropertyType_1_28.Margin,
                new MarginDescription()
                {
                    Left = controlPanelDescription.SendButtonLeftMargin,
                    Top = controlPanelDescription.SendButtonTopMargin,
                    Right = controlPanelDescription.SendButtonRightMargin,
                    Bottom = controlPanelDescription.SendButtonBottomMargin
                });

        }

        /// <summary>
        /// Only column bar displays change. They get a fixed 0 to 100 range, a percent format
        /// configured in the application server, and their actual-value font moved to template
        /// entries.
        /// </summary>
        private static void UpgradeColumnBarDisplay(StatusDisplayElementDescription displayElementDescription)
        {
            if (displayElementDescription.StatusTextDescription.DisplayType == StatusElementDisplayType.ColumnBar)
            {
                displayElementDescription.StatusTextDescription.ValueRange = new NumericMinMaxDescription();
                displayElementDescription.StatusTextDescription.ValueRange.MinValue = 0;
                displayElementDescription.StatusTextDescription.ValueRange.MaxValue = 100;
                displayElementDescription.StatusTextDescription.ValueRange.MinMaxType = ControlElementMinMaxType.Fixed;
                displayElementDescription.StatusTextDescription.Format = "0%";
                displayElementDescription.StatusTextDescription.FormatConfigurationMode = ConfigurationMode.InApplicationServer;

                //Transfer to new appearances
                var oldTextDescription = GetAppearanceOrNull(displayElementDescription, ItemAppearanceType.StatusElementActualValueTextState);
                if (oldTextDescription != null)
                {
                    // "ColumnBarDisplay" equals the name GetElementName gives column bar displays,
                    // so these lookups meet entries already retagged by UpgradeDesignerObject.
                    var newBorderAppearanceDescription = GetOrCreateAppearanceDescription(displayElementDescription, ItemAppearanceType.StatusElementTemplate, "ColumnBarDisplay");
                    newBorderAppearanceDescription.ForegroundColor = oldTextDescription.ForegroundColor;
                    newBorderAppearanceDescription.BorderColor = oldTextDescription.ForegroundColor; //we copy both differently in the upgrader

                    var newTextAppearanceDescription = GetOrCreateAppearanceDescription(displayElementDescription, ItemAppearanceType.StatusElementTemplateText, "ColumnBarDisplay");
                    newTextAppearanceDescription.ForegroundColor = oldTextDescription.ForegroundColor;
                    newTextAppearanceDescription.FontStyleType = oldTextDescription.FontStyleType;
                    newTextAppearanceDescription.FontSize = oldTextDescription.FontSize;
                }

                // Runs whether or not the old entry was found. With null it removes nothing unless
                // the array itself holds a null entry.
                displayElementDescription.ItemAppearances = RemoveArrayElement(displayElementDescription.ItemAppearances, oldTextDescription);
            }
        }

        /// <summary>
        /// Slider inputs move their InputControlFont colors and font to template entries under
        /// "SimpleSliderInput", the name GetElementName gives sliders. The old font entry is then
        /// dropped.
        /// </summary>
        private void UpgradeSimpleSliderInput(StatusControlElementDescription controlElementDescription)
        {
            if (controlElementDescription.InputValueDescription.InputType == ControlElementInputType.SimpleSlider)
            {
                //Transfer to new appearances
                var oldTextDescription = GetAppearanceOrNull(controlElementDescription, ItemAppearanceType.InputControlFont);
                if (oldTextDescription != null)
                {
                    var newBorderAppearanceDescription = GetOrCreateAppearanceDescription(controlElementDescription, ItemAppearanceType.StatusElementTemplate, "SimpleSliderInput");
                    newBorderAppearanceDescription.ForegroundColor = oldTextDescription.ForegroundColor;
                    newBorderAppearanceDescription.BorderColor = oldTextDescription.ForegroundColor; //we copy both differently in the upgrader

                    var newTextAppearanceDescription = GetOrCreateAppearanceDescription(controlElementDescription, ItemAppearanceType.StatusElementTemplateText, "SimpleSliderInput");
                    newTextAppearanceDescription.ForegroundColor = oldTextDescription.ForegroundColor;
                    newTextAppearanceDescription.FontStyleType = oldTextDescription.FontStyleType;
                    newTextAppearanceDescription.FontSize = oldTextDescription.FontSize;
                }
                controlElementDescription.ItemAppearances = RemoveArrayElement(controlElementDescription.ItemAppearances, oldTextDescription); ;
            }
        }

        /// <summary>
        /// Item extent is the remainder of 100 after the old value width, rounded to even at
        /// midpoints. Examples: 30 → 70; 33.4 → 66.6 → 67; 37.5 → 62.5 → 62.
        /// </summary>
        private void TransferRelativeValueWidthInPercentage(StatusDisplayElementDescription displayElementDescription, string elementName)
        {
            var relativeWidthInPercentage = displayElementDescription.StatusTextDescription.RelativeWidthInPercentage;
            var itemExtent = Math.Round(100 - relativeWidthInPercentage);
            SetAppearanceProperty(displayElementDescription, ItemAppearanceType.StatusElementImageTextState2ImageTwo, elementName, AppearancePropertyType_1_28.OrientationItemExtent, itemExtent);
        }

        /// <summary>
        /// Drop-down and date-time inputs give their button image entry the font's ForegroundColor
        /// object by reference. Nothing happens without an InputControlFont entry.
        /// </summary>
        private void UpgradeDropDownButton(StatusControlElementDescription controlElementDescription, string elementName)
        {
            var oldTextDescription = GetAppearanceOrNull(controlElementDescription, ItemAppearanceType.InputControlFont);
            if (oldTextDescription != null)
            {
                var newImageForegroundAppearanceDescription = GetOrCreateAppearanceDescription(controlElementDescription, ItemAppearanceType.InputControlButtonImage, elementName);
                newImageForegroundAppearanceDescription.ForegroundColor = oldTextDescription.ForegroundColor;
            }
        }

        /// <summary>
        /// Copies the InnerMargin of a view or view frame to each of its screen group containers as
        /// one shared instance. Other objects change nothing.
        /// </summary>
        private void ApplyScreenGroupAwareContainerPadding(object designerObject)
        {
            MarginDescription margin = null;
            IEnumerable<ScreenGroupContainerDescription> screenGroupContainerDescriptions = null;

            var viewDescription = designerObject as ViewDescription;
            if (viewDescription != null)
            {
                margin = viewDescription.InnerMargin;
                screenGroupContainerDescriptions = viewDescription.ScreenGroupContainers;
            }
            else
            {
                var viewFrameDescription = designerObject as ViewFrameDescription;
                if (viewFrameDescription != null)
                {
                    margin = (viewFrameDescription).InnerMargin;
                    screenGroupContainerDescriptions = viewFrameDescription.ScreenGroupContainers;
                }
            }

            if (screenGroupContainerDescriptions != null)
            {
                foreach (var screenGroupContainerDescription in screenGroupContainerDescriptions)
                {
                    screenGroupContainerDescription.InnerMargin = margin;
                }
            }

        }

        /// <summary>
        /// True only for views and view frames, the objects that carry screen group containers.
        /// </summary>
        private static bool IsScreenGroupAwareContainer(object designerObject)
        {
            if (designerObject is ViewDescription)
            {
                return true;
            }
            if (designerObject is ViewFrameDescription)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Indexes the provider's elements by name; a repeated name makes Add throw
        /// ArgumentException.
        /// </summary>
        private static Dictionary<string, AppearanceElement128> GetAllAppearanceElementsDictionary()
        {
            var allAppearanceElementsDictionary = new Dictionary<string, AppearanceElement128>();
            foreach (var appearanceElement in AppearanceElementsProvider.GetAllAppearanceElements())
            {
                allAppearanceElementsDictionary.Add(appearanceElement.ElementName, appearanceElement);
            }
            return allAppearanceElementsDictionary;
        }


        /// <summary>
        /// Deep-copies by writing the object with DataContractSerializer into memory and reading it
        /// back, so T must be serializable that way. Null throws ArgumentNullException.
        /// </summary>
        public static T Clone<T>(T orignialObject) where T : class
        {
            if (orignialObject == null)
            {
                throw new ArgumentNullException(nameof(orignialObject));
            }
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, orignialObject);
                // The stream is rewound so ReadObject starts at the data just written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Sets horizontal alignment from the object's TextDescription and vertical alignment from
        /// the old border, or Center without one. The target entry depends on type and text mode.
        /// Buttons and view references use the difference or text-state body text, and hyperlinks
        /// use the second header image state or the actual-value state. Any other type throws
        /// NotSupportedException.
        /// </summary>
        private void TransferBodyContentAlignment(ILayoutPanelElementDescription designerObject)
        {
            var oldBorderDescription = GetOldBorderDescription(designerObject);
            var defaultValue = oldBorderDescription?.VerticalBorderContentAlignment ?? VerticalAlignmentType.Center;

            ItemAppearanceType targetItemType;
            HorizontalAlignmentType horizontalAlignmentType;

            var buttonElementDescription = designerObject as StatusButtonElementDescription;
            if (buttonElementDescription != null)
            {
                var isDiffered = buttonElementDescription.TextDescription.TextMode == StatusImageLabelTextMode.Differed;
                horizontalAlignmentType = buttonElementDescription.TextDescription.HorizontalAlignment;
                targetItemType = isDiffered ? ItemAppearanceType.ButtonTextImageDifferenceBodyText : ItemAppearanceType.ButtonTextImageTextStateBodyText;
            }
            else
            {
                var viewReferenceDescription = designerObject as ViewReferenceDescription;
                if (viewReferenceDescription != null)
                {
                    var isDiffered = viewReferenceDescription.TextDescription.TextMode == StatusImageLabelTextMode.Differed;
                    horizontalAlignmentType = viewReferenceDescription.TextDescription.HorizontalAlignment;
                    targetItemType = isDiffered ? ItemAppearanceType.ButtonTextImageDifferenceBodyText : ItemAppearanceType.ButtonTextImageTextStateBodyText;
                }
                else
                {
                    var hyperlinkElementDescription = designerObject as StatusHyperlinkElementDescription;
                    if (hyperlinkElementDescription != null)
                    {
                        var isDiffered = hyperlinkElementDescription.TextDescription.TextMode == StatusImageLabelTextMode.Differed;
                        horizontalAlignmentType = hyperlinkElementDescription.TextDescription.HorizontalAlignment;
                        targetItemType = isDiffered ? ItemAppearanceType.StatusElementImageTextState2ImageHeader2 : ItemAppearanceType.StatusElementActualValueTextState;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }

            // First throws InvalidOperationException when no entry of the target type exists, so
            // earlier steps must have created it. The search ignores ElementName.
            var targetItemAppearance = designerObject.ItemAppearances.First(a => a.ItemAppearanceType == targetItemType);
            targetItemAppearance.HorizontalAlignment = horizontalAlignmentType;
            targetItemAppearance.VerticalAlignment = defaultValue;
        }

        /// <summary>
        /// Views only, not view frames. Each view's screen groups get the unlockable mode if some
        /// control panel in it locks buttons, and the always-locked mode otherwise.
        /// </summary>
        private void UpgradeControlInputLockMode()
        {
            if (m_PresentationData.Views != null)
            {
                foreach (var viewDescription in m_PresentationData.Views)
                {
                    if (HasButtonInputLockWithin(viewDescription.ViewElements))
                    {
                        ApplyControlInputLockMode(viewDescription, ControlInputLockMode.CanBeUnlockedAfterLockingButtonPressed);
                    }
                    else
                    {
                        ApplyControlInputLockMode(viewDescription, ControlInputLockMode.AllButtonsAlwaysLocked);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the mode to every screen group container of the view; with no containers nothing
        /// is stored.
        /// </summary>
        private void ApplyControlInputLockMode(ViewDescription viewDescription, ControlInputLockMode mode)
        {
            if (viewDescription.ScreenGroupContainers != null)
            {
                foreach (var screenGroupContainer in viewDescription.ScreenGroupContainers)
                {
                    screenGroupContainer.ControlInputLockMode = mode;
                }
            }
        }

        /// <summary>
        /// Returns true at the first control panel whose buttons are not always unlocked. It
        /// recurses only through control panels' LayoutElements, not other containers or templates.
        /// Example: a view whose one panel is always unlocked but holds a nested panel that is not
        /// gives true.
        /// </summary>
        private bool HasButtonInputLockWithin(ILayoutPanelElementDescription[] items)
        {
            if (items == null)
            {
                return false;
            }
            foreach (var item in items)
            {
                var controlPanelDescription = item as StatusControlPanelDescription;
                if (controlPanelDescription != null)
                {
                    if (!controlPanelDescription.IsButtonInputAlwaysUnlocked)
                    {
                        return true;
                    }
                    if (HasButtonInputLockWithin(controlPanelDescription.LayoutElements))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Views only. It needs the UserEventActions that UpgradeAllDesignerObjects created, so it
        /// must run after that step.
        /// </summary>
        private void UpgradeIsControlPinRequired()
        {
            if (m_PresentationData.Views != null)
            {
                foreach (var viewDescription in m_PresentationData.Views)
                {
                    UpgradeIsControlPinRequired(viewDescription, viewDescription.ViewElements);
                }
            }
        }

        /// <summary>
        /// Each item directly under a control panel takes that panel's IsControlPinRequired: on
        /// every user event action of a button, and on the control element itself. Items directly
        /// under the view keep their values. Nested panels recurse with themselves as parent, so
        /// their children follow the inner panel's flag.
        /// </summary>
        private void UpgradeIsControlPinRequired(object parent, ILayoutPanelElementDescription[] items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    var controlPanelDescription = parent as StatusControlPanelDescription;
                    if (controlPanelDescription != null)
                    {
                        var buttonElementDescription = item as StatusButtonElementDescription;
                        if (buttonElementDescription != null)
                        {
                            foreach (var userEventActionDescription in buttonElementDescription.UserEventActions ?? new UserEventActionDescription[0])
                            {
                                userEventActionDescription.IsControlPinRequired = controlPanelDescription.IsControlPinRequired;
                            }
                        }
                        var controlElementDescription = item as StatusControlElementDescription;
                        if (controlElementDescription != null)
                        {
                            controlElementDescription.IsControlPinRequired = controlPanelDescription.IsControlPinRequired;
                        }
                    }

                    var controlPanelItem = item as StatusControlPanelDescription;
                    if (controlPanelItem != null)
                    {
                        UpgradeIsControlPinRequired(controlPanelItem, controlPanelItem.LayoutElements);
                    }
                }
            }
        }
    }
}
