using System.Windows;
using System.Windows.Data;

namespace BrideVik
{
    public static class MultiLanguageTextExtensions
    {
        /// <summary>
        /// Binds the text's Text to the property one way, so the target follows a language switch.
        /// </summary>
        public static void BindToProperty(this IMultiLanguageText text, DependencyObject target, DependencyProperty property)
        {
            BindingOperations.SetBinding(target, property, new Binding(nameof(IMultiLanguageText.Text)) { Source = text, Mode = BindingMode.OneWay });
        }
    }
}
