/*
 * Lists the kinds of input a data field can be edited with.
 */
namespace BrideVik
{
    public enum DataInputType
    {
        Text,
        MultiLineTextBox,
        Number,
        Password,
        CheckBox,
        ConstantText,
        Label,
        Custom
    }
}
