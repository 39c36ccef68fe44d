/*
 * Lets a value input box be told to try applying its value.
 */
namespace BrideVik
{
    public interface IValueInputBox
    {
        void TryApplyValue();
    }
}
