/*
 * Describes one choosable value: multi-language display name, raw value and text-ID prefix.
 */
using System.Windows;


namespace BrideVik
{
    public interface IEnumEntry
    {
        IMultiLanguageText DisplayName { get; }
        object ObjectValue { get; }
        string TextIdPrefix { get; }
    }
}
