/*
 * Answers lookups about the old appearance model: which element names count as old, which
 * appearance properties belong to the border, image and orientation groups, which properties an
 * old item appearance type could carry, what default an old property had, and which old item
 * appearance type a new one maps back to. All state is a set of static string lists filled once
 * when the type is initialised and only read afterwards, so the methods share no per-call state
 * and need no call order. Every lookup is an exact, case-sensitive string comparison. Property
 * names are matched against the enum member names that AppearancePropertyType ToString produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.AppUpgraders;
using BrideVik.App;

namespace BrideVik.Shared.Upgrade_1_28
{
    public static class AppearanceUtilities
    {
        /// <summary>
        /// GetOldElementNames hands out this list as it stands, so callers receive the same list
        /// object on every call, in this order.
        /// </summary>
        private static readonly List<string> m_OldElementNames = new List<string>
        {
            "FlowLayoutPanel",
            "GridLayoutPanel",
            "AbsoluteLayoutPanel",
            "ChartPanel",
            "MessageListPanel",
            "TextDisplay",
            "ColumnBarDisplay",
            "NumericDisplay",
            "DateTimeDisplay",
            "NumericInput",
            "DropDownListInput",
            "DateTimeInput",
            "TextInput",
            "SimpleSliderInput",
            "ViewReference",
            "Hyperlink",
            "Image",
            "ControlButton",
            "View",
            "ViewFrame",
            "ViewPlaceHolder",
            "Template",
            "TemplateElement",
        };

        /// <summary>
        /// Read only through IsTextBoxElement, as the element test for the "Entry" margin rule in
        /// TryGetOldPropertyDefault.
        /// </summary>
        private static readonly List<string> m_TextBoxElement = new List<string>
        {
            "NumericInput",
            "TextInput",
        };

        /// <summary>
        /// Element names whose "Text" item defaults to a zero margin in TryGetOldPropertyDefault.
        /// "Text" is listed among the display names so that the plain text element matches as well.
        /// </summary>
        private static readonly List<string> m_DisplayOrTextElement = new List<string>
        {
            "NumericDisplay",
            "TextDisplay",
            "DateTimeDisplay",
            "ColumnBarDisplay",
            "Text",
        };

        /// <summary>
        /// Border-group property names, stored as enum member names so that
        /// IsBorderAppearanceProperty can compare them directly with incoming property-name
        /// strings.
        /// </summary>
        private static readonly List<string> m_BorderApperanceProperties = new List<string>
        {
            AppearancePropertyType.BorderPositionOptions.ToString(),
            AppearancePropertyType.Margin.ToString(),
            AppearancePropertyType.CornerRadius.ToString(),
            AppearancePropertyType.IsAutoCornerRadiusEnabled.ToString(),
            AppearancePropertyType.StrokeThickness.ToString(),
            AppearancePropertyType.BorderStyleAppearanceMode.ToString(),
            AppearancePropertyType.MarginAppearanceMode.ToString(),
        };

        /// <summary>
        /// Image-group property names, in the same enum-name form, queried by
        /// IsImageAppearanceProperty.
        /// </summary>
        private static List<string> m_ImageApperanceProperties = new List<string>
        {
            AppearancePropertyType.ImageWidth.ToString(),
            AppearancePropertyType.IsAutoImageWidthEnabled.ToString(),
            AppearancePropertyType.ImageHeight.ToString(),
            AppearancePropertyType.ImageDistance.ToString(),
            AppearancePropertyType.ImagePosition.ToString(),
            AppearancePropertyType.ImageAppearanceMode.ToString(),
            AppearancePropertyType.ImagePositionAppearanceMode.ToString(),
        };

        /// <summary>
        /// Orientation-group property names, queried by IsOrientationAppearanceProperty.
        /// </summary>
        private static List<string> m_OrientationApperanceProperties = new List<string>
        {
            AppearancePropertyType.Orientation.ToString(),
            AppearancePropertyType.OrientationItemExtent.ToString(),
            AppearancePropertyType.OrientationAppearanceMode.ToString(),
        };

        /// <summary>
        /// Returns the old default of a property as a string, or null when no default is recorded
        /// for this element, item type and property. Checks run top to bottom and the first match
        /// wins, so the Entry margin rule and the sub-button rules take precedence over the
        /// element-specific rules further down. elementName must not be null whenever the
        /// StrokeThickness or BackgroundColor branch reaches an EndsWith call. Example:
        /// ("ControlButton", "ScanButton", "ImageWidth") is caught by the sub-button block and
        /// returns "40" before the Image rules are looked at.
        /// </summary>
        public static string TryGetOldPropertyDefault(string elementName, string itemAppearanceType, string propertyName)
        {
            // This rule applies to an Entry item on any element, whatever the element's name.
            if (itemAppearanceType == "Entry" && propertyName == AppearancePropertyType.Margin.ToString())
            {
                return "2,2,2,1";
            }

            // Within this block, sub-button types get only ForegroundColor and ImageWidth. Any
            // other property falls through to the general rules below, where IsSubButton is
            // checked again for StrokeThickness.
            if (IsSubButton(itemAppearanceType))
            {
                if (propertyName == AppearancePropertyType.ForegroundColor.ToString())
                {
                    return "0,0,0";
                }

                // ImageWidth always yields a value for a sub-button: 40 for scan and image-command
                // buttons, 24 for the drop-down button, 48 for the input lock, and 32 for the one
                // remaining sub-button type, TextCommandButton.
                if (propertyName == AppearancePropertyType.ImageWidth.ToString())
                {
                    if (itemAppearanceType == "ScanButton" || itemAppearanceType == "ImageCommandButton")
                    {
                        return "40";
                    }
                    else if (itemAppearanceType == "DropDownButton")
                    {
                        return "24";
                    }
                    else if (itemAppearanceType == "ControlInputLock")
                    {
                        return "48";
                    }
                    else
                    {
                        return "32";
                    }
                }
            }

            // Example: ("TextDisplay", "Text", "Margin") returns "0,0,0,0". ("TextInput", "Text",
            // "Margin") is not in the display list, matches none of the later rules, and ends with
            // null.
            if (IsDisplayOrText(elementName) && itemAppearanceType == "Text" && propertyName == AppearancePropertyType.Margin.ToString())
            {
                return "0,0,0,0";
            }

            if (IsTextBoxElement(elementName) && itemAppearanceType == "Entry" && propertyName == AppearancePropertyType.Margin.ToString())
            {
                return "2,2,2,1";
            }

            // From here the checks form one else-if chain keyed mostly on the property name, so at
            // most one branch runs. CornerRadius never yields null: it is "6" for ViewReference
            // and "0" for every other element.
            if (propertyName == AppearancePropertyType.CornerRadius.ToString())
            {
                if (elementName == "ViewReference")
                {
                    return "6";
                }
                else
                {
                    return "0";
                }
            }
            else if (itemAppearanceType == "Image" && propertyName == AppearancePropertyType.ImageWidth.ToString())
            {
                // Link elements (ViewReference and Hyperlink) get a 24 image instead of the 32
                // used elsewhere. ImageHeight below follows the same split.
                if (IsLink(elementName))
                {
                    return "24";
                }
                else
                {
                    return "32";
                }
            }
            else if (itemAppearanceType == "Image" && propertyName == AppearancePropertyType.ImageHeight.ToString())
            {
                if (IsLink(elementName))
                {
                    return "24";
                }
                else
                {
                    return "32";
                }
            }
            else if (itemAppearanceType == "Image" && propertyName == AppearancePropertyType.ImageDistance.ToString())
            {
                return "5";
            }
            else if (propertyName == AppearancePropertyType.StrokeThickness.ToString())
            {
                // The slider item of ColumnBarDisplay and SimpleSliderInput is tested first, so it
                // gets "2" ahead of the general rules. Any other item of those two elements falls
                // through: ("ColumnBarDisplay", "Text", "StrokeThickness") reaches the Display
                // test and gets "0".
                if (elementName == "ColumnBarDisplay" || elementName == "SimpleSliderInput")
                {
                    if (itemAppearanceType == "SimpleSlider")
                    {
                        return "2";
                    }
                }

                // ViewReference is tested before the button rule. ControlButton, and any
                // sub-button item on any element, gets "4". Every remaining element gets "0", so
                // StrokeThickness never yields null.
                if (elementName == "ViewReference")
                {
                    return "1";
                }
                else if (elementName == "ControlButton" || IsSubButton(itemAppearanceType))
                {
                    return "4";
                }
                else if (elementName.EndsWith("Display") || elementName.EndsWith("Input"))
                {
                    return "0";
                }
                else
                {
                    return "0";
                }
            }
            else if (propertyName == AppearancePropertyType.BackgroundColor.ToString())
            {
                // Unlike the branches above, BackgroundColor can end with null. Only the slider
                // item of the two slider elements and the Text item of Display elements get a
                // value, and both come from the same HtmlColorCreator.FromArgb call.
                if (elementName == "ColumnBarDisplay" || elementName == "SimpleSliderInput")
                {
                    if (itemAppearanceType == "SimpleSlider")
                    {
                        return HtmlColorCreator.FromArgb(0, 255, 255, 255);
                    }
                }

                if (elementName.EndsWith("Display"))
                {
                    if (itemAppearanceType == "Text")
                    {
                        return HtmlColorCreator.FromArgb(0, 255, 255, 255);
                    }
                }
            }
            else if (itemAppearanceType == "SimpleSlider" && propertyName == AppearancePropertyType.ImageDistance.ToString())
            {
                // A slider item's image distance is "2", not the "5" given to Image items above.
                return "2";
            }
            else if (elementName.EndsWith("Display") && itemAppearanceType == "HeaderText" && propertyName == AppearancePropertyType.Orientation.ToString())
            {
                // Only the HeaderText item of Display elements has an Orientation default.
                // Orientation for any other item returns null.
                return "Horizontal";
            }

            // Null tells the caller that no old default is recorded for this combination.
            return null;
        }

        private static bool IsTextBoxElement(string elementName)
        {
            return m_TextBoxElement.Contains(elementName);
        }

        private static bool IsDisplayOrText(string elementName)
        {
            return m_DisplayOrTextElement.Contains(elementName);
        }

        public static bool IsBorderAppearanceProperty(string propertyName)
        {
            return m_BorderApperanceProperties.Contains(propertyName);
        }

        public static bool IsImageAppearanceProperty(string propertyName)
        {
            return m_ImageApperanceProperties.Contains(propertyName);
        }

        public static bool IsOrientationAppearanceProperty(string propertyName)
        {
            return m_OrientationApperanceProperties.Contains(propertyName);
        }

        public static IEnumerable<string> GetOldElementNames()
        {
            return m_OldElementNames;
        }

        /// <summary>
        /// These five item types are treated as sub-buttons. TryGetOldPropertyDefault gives them
        /// button defaults, and GetOldItemAppearanceType maps them on old elements to
        /// "ButtonDefault".
        /// </summary>
        public static bool IsSubButton(string itemAppearanceType)
        {
            return itemAppearanceType == "TextCommandButton"
                || itemAppearanceType == "ControlInputLock"
                || itemAppearanceType == "ScanButton"
                || itemAppearanceType == "DropDownButton"
                || itemAppearanceType == "ImageCommandButton";
        }

        /// <summary>
        /// TryGetOldPropertyDefault uses this test to pick 24 instead of 32 for image width and
        /// height.
        /// </summary>
        public static bool IsLink(string elementName)
        {
            return elementName == "ViewReference"
                || elementName == "Hyperlink";
        }

        /// <summary>
        /// Reports whether an old item appearance type could carry the given property. Each known
        /// type maps to a fixed array of enum member names, built anew on every call. An unknown or
        /// null type leaves the array null, and the result is false. Examples: ("Border",
        /// "BackgroundColor") is true and ("Border", "FontSize") is false. ("Panel",
        /// "BackgroundColor") is also false, because Panel lists only foreground and font
        /// properties.
        /// </summary>
        public static bool IsPropertySupportedInOldAppearance(string itemApperanceType, string propertyName)
        {
            string[] supportedProperties = null;
            if (itemApperanceType == "View")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                };
            }
            else if (itemApperanceType == "ViewTitle")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "ViewLink")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.BorderColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "Text")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "HeaderText")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "ButtonDefault")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.BorderColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "ButtonPressed")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.BorderColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "Entry")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "Panel")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "Border")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.BorderColor.ToString(),
                };
            }
            else if (itemApperanceType == "ViewLinkSelected")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                    AppearancePropertyType.ForegroundColor.ToString(),
                    AppearancePropertyType.BorderColor.ToString(),
                    AppearancePropertyType.FontSize.ToString(),
                    AppearancePropertyType.FontStyleType.ToString(),
                };
            }
            else if (itemApperanceType == "ViewFrame")
            {
                supportedProperties = new string[]
                {
                    AppearancePropertyType.BackgroundColor.ToString(),
                };
            }

            // Contains here is the LINQ extension on the array and compares the names exactly.
            if (supportedProperties != null)
            {
                return supportedProperties.Contains(propertyName);
            }

            return false;
        }

        /// <summary>
        /// Maps a new item appearance type back to the old type that held the same settings, but
        /// only when isOldElement is true; otherwise the input is returned unchanged. A type that
        /// no rule matches also passes through as it is.
        /// </summary>
        public static string GetOldItemAppearanceType(string newItemAppearanceType, string elementName, bool isOldElement)
        {
            var itemAppearanceType = newItemAppearanceType;
            if (isOldElement)
            {
                // Every test reads newItemAppearanceType rather than the running result, and the
                // element/type pairs do not overlap, so at most one rewrite applies. Example:
                // ("SimpleSlider", "ColumnBarDisplay", true) gives "Text", while the same type on
                // "SimpleSliderInput" gives "Entry".
                if (IsSubButton(newItemAppearanceType))
                {
                    itemAppearanceType = "ButtonDefault";
                }

                if (elementName == "ColumnBarDisplay" && newItemAppearanceType == "SimpleSlider")
                {
                    itemAppearanceType = "Text";
                }

                if (elementName == "ColumnBarDisplay" && newItemAppearanceType == "SimpleSliderValue")
                {
                    itemAppearanceType = "Text";
                }

                if (elementName == "SimpleSliderInput" && newItemAppearanceType == "SimpleSlider")
                {
                    itemAppearanceType = "Entry";
                }

                if (elementName == "SimpleSliderInput" && newItemAppearanceType == "SimpleSliderValue")
                {
                    itemAppearanceType = "Entry";
                }

                if (elementName == "ControlButton" && newItemAppearanceType == "HeaderTextDefault")
                {
                    itemAppearanceType = "ButtonDefault";
                }

                if (elementName == "ControlButton" && newItemAppearanceType == "HeaderTextPressed")
                {
                    itemAppearanceType = "ButtonPressed";
                }

                if (elementName == "ControlButton" && newItemAppearanceType == "HeaderTextCommon")
                {
                    itemAppearanceType = "ButtonDefault";
                }

                if (elementName == "ControlButton" && newItemAppearanceType == "ButtonCommon")
                {
                    itemAppearanceType = "ButtonDefault";
                }

                // On ViewReference, the pressed header text maps to the selected link state, while
                // both the common link and the default header text map to the plain link state.
                if (elementName == "ViewReference")
                {
                    if (newItemAppearanceType == "ViewLinkCommon")
                    {
                        itemAppearanceType = "ViewLink";
                    }

                    if (newItemAppearanceType == "HeaderTextDefault")
                    {
                        itemAppearanceType = "ViewLink";
                    }

                    if (newItemAppearanceType == "HeaderTextPressed")
                    {
                        itemAppearanceType = "ViewLinkSelected";
                    }
                }
            }

            return itemAppearanceType;
        }
    }
}
