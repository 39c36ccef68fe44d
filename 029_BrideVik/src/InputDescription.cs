/*
 * Describes one form input: label, bound property name, required flag and input kind, plus an
 * optional enum type, alternative source, custom control type and three untyped parameters. The
 * three constructors build a typed input, a label-only entry and a custom-control input. Format is
 * the only property that can be set after construction.
 */
using System;

namespace BrideVik
{
    public class InputDescription
    {
        public string LabelText { get; private set; }

        public string PropertyName { get; private set; }

        public bool IsRequired { get; private set; }

        public DataInputType DataInputType { get; private set; }

        public object AlternativeSource { get; private set; }

        public Type EnumType { get; private set; }
        public Type CustomInputControlType { get; private set; }
        public object Param1 { get; private set; }
        public object Param2 { get; private set; }
        public object Param3 { get; private set; }
        public string Format { get; set; }

        /// <summary>
        /// Defaults to a text input with no alternative source or enum type; the custom-control
        /// fields stay null.
        /// </summary>
        public InputDescription(string labelText, string propertyName, bool isRequired, DataInputType textBoxType = DataInputType.Text, object alternativeSource = null, Type enumType = null)
        {
            LabelText = labelText;
            PropertyName = propertyName;
            IsRequired = isRequired;
            DataInputType = textBoxType;
            AlternativeSource = alternativeSource;
            EnumType = enumType;
        }

        /// <summary>
        /// Label-only entry: PropertyName stays null and IsRequired stays false.
        /// </summary>
        public InputDescription(string labelText)
        {
            LabelText = labelText;
            this.DataInputType = DataInputType.Label;
        }

        /// <summary>
        /// Always sets DataInputType.Custom; EnumType and AlternativeSource stay null, and the
        /// three parameters are passed through unchanged.
        /// </summary>
        public InputDescription( string labelText, string propertyName, bool isRequired, Type customInputControlType, object param1 = null, object param2 = null, object param3 = null )
        {
            LabelText = labelText;
            IsRequired = isRequired;
            PropertyName = propertyName;
            CustomInputControlType = customInputControlType;
            DataInputType = DataInputType.Custom;
            Param1 = param1;
            Param2 = param2;
            Param3 = param3;
        }
    }
}
