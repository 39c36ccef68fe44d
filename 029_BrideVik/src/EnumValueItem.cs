/*
 * Turns every member of an enum type into an item pairing its name with its integer value and the
 * original boxed enum value, so a list can show names while keeping both number and typed value.
 */
using System;
using System.Collections.Generic;

namespace BrideVik
{
    public class EnumValueItem
    {
        public String Text { get; private set; }
        public int Value { get; private set; }
        public object EnumValue { get; set; }

        public EnumValueItem(string text, object value)
        {
            Text = text;
            // Unboxing to int works only when the enum's underlying type is int; any other
            // underlying type throws InvalidCastException here.
            Value = (int)value;
            EnumValue = value;
        }

        public static List<EnumValueItem> GetItems(Type type)
        {
            // Non-enum types are rejected before any items are built.
            if(!type.IsEnum)
            {
                throw new NotSupportedException();
            }

            List<EnumValueItem> items = new List<EnumValueItem>();
            foreach(var value in Enum.GetValues(type))
            {
                EnumValueItem item = new EnumValueItem(Enum.GetName(type, value), value);
                items.Add(item);
            }
            return items;
        }
    }
}
