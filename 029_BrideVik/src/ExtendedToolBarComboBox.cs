/*
 * A ComboBox with its own default style key. Each instance merges the ExtendedToolBarComboBox.xaml
 * dictionary from SharedStyles into its resources.
 */
using System.Windows;
using System.Windows.Controls;
using BrideVik.Styles;

namespace BrideVik
{
    public class ExtendedToolBarComboBox : ComboBox
    {
        static ExtendedToolBarComboBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedToolBarComboBox), new FrameworkPropertyMetadata(typeof(ExtendedToolBarComboBox)));

        public ExtendedToolBarComboBox() => Resources.MergedDictionaries.Add(SharedStyles.GetResourceDictionary(nameof(ExtendedToolBarComboBox) + ".xaml"));
    }
}
