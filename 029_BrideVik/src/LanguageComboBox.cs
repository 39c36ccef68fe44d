/*
 * Keeps this combo box and TextService.UiInstance.CurrentLanguage in step both ways. The
 * constructor fills the items and the selection. A weak "CurrentLanguage" handler copies service
 * changes into SelectedItem, and selection changes write back to the service.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BrideVik
{
    public sealed class LanguageComboBox : ComboBox
    {
        public LanguageComboBox()
        {
            DisplayMemberPath = "NativeName";
            // With no UI text service instance, the box stays empty and no handlers are attached.
            if (TextService.UiInstance == null)
                return;


            ItemsSource = TextService.UiInstance.LanguageInfos;
            SelectedItem = TextService.UiInstance.CurrentLanguage;

            this.SelectionChanged += new SelectionChangedEventHandler(LanguageComboBox_SelectionChanged);
            PropertyChangedEventManager.AddHandler(TextService.UiInstance, UiInstance_PropertyChanged, "CurrentLanguage");
        }

        private void UiInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (TextService.UiInstance.CurrentLanguage != SelectedItem)
            {
                SelectedItem = TextService.UiInstance.CurrentLanguage;
            }
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only changes made after loading write back. The inequality check stops the two
            // handlers from echoing each other.
            if (this.IsLoaded)
            {
                if (TextService.UiInstance.CurrentLanguage != SelectedItem)
                {
                    TextService.UiInstance.CurrentLanguage = (TextLanguageInfo)SelectedItem;
                }
            }
        }
    }
}
