/*
 * Supplies a fixed table that pairs element names with the effects items each element starts with;
 * each item holds a name, a transparency value and a shadow description. The table is built once
 * when the class is first used, and GetElementsWithEffects returns it in declaration order without
 * filtering or copying. Elements with a pressed state (ControlButton, StateButton, Switch,
 * CheckBox, RadioButton and ViewReference) carry two items, EffectsDefault and EffectsPressed.
 * Every other element carries a single EffectsCommon item.
 */
using System.Collections.Generic;

namespace BrideVik.Shared.Upgrade_1_29
{
    public static class ElementsWithEffectsProvider
    {
        /// <summary>
        /// Each element name appears once. Every item has transparency "0" and the same shadow
        /// text, written as comma-separated Depth and Color settings, except Line, whose shadow
        /// string differs from all the others.
        /// </summary>
        private static List<ElementWithEffects> m_ElementsWithEffects = new List<ElementWithEffects>
        {
            new ElementWithEffects("AbsoluteLayoutPanel", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("GridLayoutPanel", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("FlowLayoutPanel", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("Text", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("Rectangle", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("Ellipse", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("Polygon", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("Line", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "") }),
            new ElementWithEffects("Image", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("NumericDisplay", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5")}),
            new ElementWithEffects("TextDisplay", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("DateTimeDisplay", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("ColumnBarDisplay", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("NumericInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("NumericStepperInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("TextInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("DropDownListInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("DateTimeInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("SimpleSliderInput", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("ControlButton", new EffectsItem[] {new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("StateButton", new EffectsItem[] {new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("Switch", new EffectsItem[] {new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("CheckBox", new EffectsItem[] {new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),
            new ElementWithEffects("RadioButton", new EffectsItem[] {new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),


            new ElementWithEffects("ViewReference", new EffectsItem[] { new EffectsItem("EffectsDefault", "0", "Depth=0,Color=#A98080A5"), new EffectsItem("EffectsPressed", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("Hyperlink", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("MessageListPanel", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("ChartPanel", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),

            new ElementWithEffects("TemplateElement", new EffectsItem[] { new EffectsItem("EffectsCommon", "0", "Depth=0,Color=#A98080A5") }),
        };

        /// <summary>
        /// Holds one effects item. Its values are kept as the strings passed in and are not parsed
        /// anywhere in this class.
        /// </summary>
        public class EffectsItem
        {
            public string EffectsItemName { get; }
            public string Transparency { get; }
            public string Shadow { get; }

            public EffectsItem(string effectsName, string transparency, string shadow)
            {
                EffectsItemName = effectsName;
                Transparency = transparency;
                Shadow = shadow;
            }
        }
        /// <summary>
        /// Pairs an element name with its effects items. The sequence is the array passed in, so
        /// items keep their declared order.
        /// </summary>
        public class ElementWithEffects
        {
            public string ElementName { get; }
            public IEnumerable<EffectsItem> EffectItems { get; }

            public ElementWithEffects(string elementName, IEnumerable<EffectsItem> effectItems)
            {
                ElementName = elementName;
                EffectItems = effectItems;
            }
        }

        /// <summary>
        /// Callers receive the shared list itself, and enumerating it yields the entries above in
        /// order.
        /// </summary>
        public static IEnumerable<ElementWithEffects> GetElementsWithEffects()
        {
            return m_ElementsWithEffects;
        }

    }
}
