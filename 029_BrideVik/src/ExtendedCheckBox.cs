/*
 * A CheckBox whose content is a TextBlock rebuilt from its Text property. MultiLanguageText holds
 * a text id: it is resolved through TextService and bound into Text, and each Text change then
 * builds a new TextBlock. The TextBlock's FontWeight, TextTrimming and TextWrapping are bound to
 * the checkbox, so later changes to those properties still reach the shown text. By default text
 * does not wrap and is trimmed with an ellipsis.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideVik
{
	public class ExtendedCheckBox : CheckBox
	{
		#region Public Properties

		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ExtendedCheckBox), new PropertyMetadata(TextWrapping.NoWrap));
		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(ExtendedCheckBox), new PropertyMetadata(TextTrimming.CharacterEllipsis));
		public TextTrimming TextTrimming
		{
			get { return (TextTrimming)GetValue(TextTrimmingProperty); }
			set { SetValue(TextTrimmingProperty, value); }
		}

		public static readonly DependencyProperty MultiLanguageTextProperty = DependencyProperty.Register("MultiLanguageText", typeof(string), typeof(ExtendedCheckBox), new UIPropertyMetadata(null, OnMultiLanguageTextChanged));
		public string MultiLanguageText
		{
			get => (string) GetValue(MultiLanguageTextProperty);
			set => SetValue(MultiLanguageTextProperty, value);
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExtendedCheckBox), new PropertyMetadata(null, OnTextChanged));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		#endregion

		#region Private static Methods

		private static void OnMultiLanguageTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var checkBox = (ExtendedCheckBox)d;
			var newValue = e.NewValue as string;

			// A null or empty id removes the localized binding and clears Text, so earlier
			// translated text does not stay visible.
			if (string.IsNullOrEmpty(newValue))
			{
				BindingOperations.ClearBinding(checkBox, TextProperty);
				checkBox.Text = null;
			}
			else
			{
				// In the designer the raw id is shown instead of calling TextService.
				if (!DesignerProperties.GetIsInDesignMode(checkBox))
				{
					MultiLanguageTextExtensions.BindToProperty(TextService.UiInstance.GetText(newValue), checkBox, ExtendedCheckBox.TextProperty);
				}
				else
				{
					checkBox.Text = newValue;
				}
			}
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var context = (ExtendedCheckBox)d;
			// A new TextBlock replaces the content on every change. The inline TextTrimming is
			// overwritten by the binding set below.
			var textBlock = new TextBlock
			{
				Text = context.Text,
				TextTrimming = TextTrimming.CharacterEllipsis,
				VerticalAlignment = VerticalAlignment.Center,
			};
			var fontWeightBinding = new Binding("FontWeight") {Source = context};
			textBlock.SetBinding(TextBlock.FontWeightProperty, fontWeightBinding);
			var textTrimmingBinding = new Binding("TextTrimming") {Source = context};
			textBlock.SetBinding(TextBlock.TextTrimmingProperty, textTrimmingBinding);
			var textWrappingBinding = new Binding("TextWrapping") {Source = context};
			textBlock.SetBinding(TextBlock.TextWrappingProperty, textWrappingBinding);

			context.Content = textBlock;
		}

		#endregion
	}
}
