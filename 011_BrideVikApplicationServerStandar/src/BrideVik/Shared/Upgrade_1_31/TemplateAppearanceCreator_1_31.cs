/*
 * Builds the default appearance descriptions for the "ViewDialog" element from an XML fragment
 * embedded in the class. GetApperanceItemStyles parses the fragment into name and property pairs
 * held by two small private classes. CreateViewDialogItemAppearanceDescriptions then converts the
 * names to the ItemAppearanceType and AppearancePropertyType enums and passes each default value
 * to AppearanceUpgradeHelper.SetAppearanceProperty. The XML is parsed again on every call, so each
 * call returns new description objects. Only the itemName, propertyName and defaultValue
 * attributes are read; styleName, textId and alternativeGroupTextId are ignored.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.AppUpgraders;

namespace BrideVik.Shared.Upgrade_1_31
{
    internal static class TemplateAppearanceCreator_1_31
    {
        /// <summary>
        /// Produces one description per AppearanceItemStyle element, in document order: Border,
        /// HeaderText, Unspecified1, Unspecified2, ButtonCommon, ImageCommon and Text. Enum.Parse
        /// is case-sensitive and throws ArgumentException when a name has no matching member, so
        /// every itemName and propertyName in the fragment must exactly match a member of its enum.
        /// </summary>
        public static IEnumerable<ItemAppearanceDescription> CreateViewDialogItemAppearanceDescriptions()
        {
            var itemAppearanceDescriptions = new List<ItemAppearanceDescription>();

            foreach (var apperanceStyle in GetApperanceItemStyles())
            {
                var itemAppearanceDescription = new ItemAppearanceDescription();
                // The element name is the same for every description; only the item type changes
                // from one style to the next.
                itemAppearanceDescription.ElementName = "ViewDialog";
                itemAppearanceDescription.ItemAppearanceType = (ItemAppearanceType)Enum.Parse(typeof(ItemAppearanceType), apperanceStyle.Name);
                foreach (var appearanceProperty in apperanceStyle.Properties)
                {
                    var appearancePropertyType = (AppearancePropertyType)Enum.Parse(typeof(AppearancePropertyType), appearanceProperty.PropertyName);
                    // Values are passed on as the raw attribute strings, for example "37,46,84"
                    // for the Border item's BorderColor and "4" for its CornerRadius.
                    AppearanceUpgradeHelper.SetAppearanceProperty(itemAppearanceDescription, appearancePropertyType, appearanceProperty.DefaultValue);
                }
                itemAppearanceDescriptions.Add(itemAppearanceDescription);
            }

            return itemAppearanceDescriptions;
        }

        private static IEnumerable<ApperanceItemStyle> GetApperanceItemStyles()
        {
            // The fragment contains several sibling AppearanceItemStyle elements, and XML allows
            // only one root. It is therefore wrapped in a Root element before LoadXml, which would
            // otherwise throw an XmlException.
            var appearanceSettingsString = "<Root>" + m_AppearanceItemStylesString + "</Root>";
            var apperanceSettings = new XmlDocument();
            apperanceSettings.LoadXml(appearanceSettingsString);
            var apperanceStyles = new List<ApperanceItemStyle>();
            // OfType<XmlElement> keeps only element children, so non-element nodes such as
            // comments or whitespace are skipped instead of being cast to XmlElement. The property
            // level uses the same filter.
            foreach (XmlElement appearanceItemStyle in apperanceSettings.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var appearanceProperties = new List<AppearanceProperty>();
                foreach (XmlElement apperanceProperty in appearanceItemStyle.ChildNodes.OfType<XmlElement>())
                {
                    // GetAttribute returns an empty string for a missing attribute, so a property
                    // without defaultValue gets an empty string as its value, not null.
                    var appearanceProperty = new AppearanceProperty(apperanceProperty.GetAttribute("propertyName"), apperanceProperty.GetAttribute("defaultValue"));
                    appearanceProperties.Add(appearanceProperty);
                }

                var apperanceItem = new ApperanceItemStyle(appearanceItemStyle.GetAttribute("itemName"), appearanceProperties);
                apperanceStyles.Add(apperanceItem);
            }

            return apperanceStyles;
        }
        /// <summary>
        /// Holds the name and default value of one property as read from the XML. Both remain
        /// strings until the caller parses the name into the enum.
        /// </summary>
        private class AppearanceProperty
        {
            public string PropertyName { get; }
            public string DefaultValue { get; }

            public AppearanceProperty(string propertyName, string defaultValue)
            {
                PropertyName = propertyName;
                DefaultValue = defaultValue;
            }
        }

        /// <summary>
        /// Holds one item style: its itemName and its properties, in document order.
        /// </summary>
        private class ApperanceItemStyle
        {
            public string Name { get; }
            public IEnumerable<AppearanceProperty> Properties { get; }

            public ApperanceItemStyle(string name, IEnumerable<AppearanceProperty> properties)
            {
                Name = name;
                Properties = properties;
            }
        }

        /// <summary>
        /// Defines seven item styles for the dialog. Within each style, property order is carried
        /// into the descriptions built from it. The leading whitespace and the tabs and line breaks
        /// between elements do not affect the result, because only element children are read.
        /// </summary>
        private static readonly string m_AppearanceItemStylesString = "\t\t\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"Border\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.DialogBorder\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BorderColor\" defaultValue=\"37,46,84\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"CornerRadius\" defaultValue=\"4\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"StrokeThickness\" defaultValue=\"2\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BorderPositionOptions\" defaultValue=\"All\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"HeaderText\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.Title\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ForegroundColor\" defaultValue=\"255,255,255\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BackgroundColor\" defaultValue=\"123,130,153\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontStyleType\" defaultValue=\"Bold\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontSize\" defaultValue=\"20\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontFamily\" defaultValue=\"\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"Margin\" defaultValue=\"8,2,8,2\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"HorizontalAlignment\" defaultValue=\"Left\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"Unspecified1\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.Body\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BackgroundColor\" defaultValue=\"255,255,255\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"Margin\" defaultValue=\"16,16,16,16\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"Unspecified2\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.Footer\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BackgroundColor\" defaultValue=\"167,171,187\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"Margin\" defaultValue=\"8,8,8,8\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"ButtonCommon\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.Buttons\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BackgroundColor\" defaultValue=\"211,214,222\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"BorderColor\" defaultValue=\"123,130,153\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"CornerRadius\" defaultValue=\"6\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"IsAutoCornerRadiusEnabled\" defaultValue=\"False\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"StrokeThickness\" defaultValue=\"2\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"Margin\" defaultValue=\"0,0,0,0\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ImageHeight\" defaultValue=\"32\" textId=\"AppearancePanel.PropertyTitle.ButtonHeight\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ImageWidth\" defaultValue=\"120\" textId=\"AppearancePanel.PropertyTitle.ButtonWidth\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ForegroundColor\" defaultValue=\"37,46,84\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontStyleType\" defaultValue=\"Bold\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontSize\" defaultValue=\"16\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontFamily\" defaultValue=\"\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"HorizontalAlignment\" defaultValue=\"Center\" alternativeGroupTextId=\"AppearancePanel.PropertyTitle.LabelAlignment\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"VerticalAlignment\" defaultValue=\"Center\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"ImageCommon\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.Symbol\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ImageWidth\" defaultValue=\"48\" textId=\"AppearancePanel.PropertyTitle.WidthAndHeight\" />\r\n" +
              "\t\t</AppearanceItemStyle>\r\n" +
              "\t\t<AppearanceItemStyle itemName=\"Text\" styleName=\"ViewDialog\" textId=\"AppearancePanel.Title.Specific.MessageText\">\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"ForegroundColor\" defaultValue=\"37,46,84\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontStyleType\" defaultValue=\"Normal\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontSize\" defaultValue=\"14\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"FontFamily\" defaultValue=\"\" />\r\n" +
              "\t\t\t<AppearanceProperty propertyName=\"HorizontalAlignment\" defaultValue=\"Left\" />\r\n" +
              "\t\t</AppearanceItemStyle>";
    }
}
