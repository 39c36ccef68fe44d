/*
 * A RadioButton whose content is a TextBlock built from its Text property. MultiLanguageText takes
 * a text id, resolves it through TextService and binds the result into Text. It works like the
 * checkbox version, except that the TextBlock's FontWeight, TextTrimming and TextWrapping use
 * two-way bindings, so changes made on the TextBlock also flow back to the radio button. Text does
 * not wrap by default and is trimmed with an ellipsis.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideVik
{
	public class ExtendedRadioButton : RadioButton
	{
		#region Public Constructors

		public ExtendedRadioButton()
		{
		}

		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ExtendedRadioButton), new PropertyMetadata(TextWrapping.NoWrap));
		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(ExtendedRadioButton), new PropertyMetadata(TextTrimming.CharacterEllipsis));
		public TextTrimming TextTrimming
		{
			get { return (TextTrimming)GetValue(TextTrimmingProperty); }
			set { SetValue(TextTrimmingProperty, value); }
		}

		public static readonly DependencyProperty MultiLanguageTextProperty = DependencyProperty.Register("MultiLanguageText", typeof(string), typeof(ExtendedRadioButton), new UIPropertyMetadata(null, OnMultiLanguageTextChanged));
		public string MultiLanguageText
		{
			get => (string) GetValue(MultiLanguageTextProperty);
			set => SetValue(MultiLanguageTextProperty, value);
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExtendedRadioButton), new PropertyMetadata(null, OnTextChanged));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		#endregion

		#region Private static Methods

		/// <summary>
		/// A null or empty id clears the binding and Text. In the designer the raw id is shown
		/// instead of a looked-up text.
		/// </summary>
		private static void OnMultiLanguageTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var radioButton = (ExtendedRadioButton)d;
			var newValue = e.NewValue as string;

			if (string.IsNullOrEmpty(newValue))
			{
				BindingOperations.ClearBinding(radioButton, TextProperty);
				radioButton.Text = null;
			}
			else
			{
				if (!DesignerProperties.GetIsInDesignMode(radioButton))
				{
					MultiLanguageTextExtensions.BindToProperty(TextService.UiInstance.GetText(newValue), radioButton, ExtendedRadioButton.TextProperty);
				}
				else
				{
					radioButton.Text = newValue;
				}
			}
		}

		/// <summary>
		/// Each Text change builds a new TextBlock and replaces the content.
		/// </summary>
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var context = (ExtendedRadioButton)d;
			context.UpdateBindings();
		}

		private void UpdateBindings()
		{
			var textBlock = new TextBlock
			{
				Text = this.Text
			};

			// Two-way, so a weight set on the TextBlock is written back to the radio button.
			var fontWeightBinding = new Binding("FontWeight")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};
			textBlock.SetBinding(TextBlock.FontWeightProperty, fontWeightBinding);

			var textTrimmingBinding = new Binding("TextTrimming")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};
			textBlock.SetBinding(TextBlock.TextTrimmingProperty, textTrimmingBinding);

			var textWrappingBinding = new Binding("TextWrapping")
			{
				Source = this,
				Mode = BindingMode.TwoWay
			};
			textBlock.SetBinding(TextBlock.TextWrappingProperty, textWrappingBinding);

			// Replacing the content drops the previous TextBlock along with its bindings.
			this.Content = textBlock;
		}
		#endregion
	}
}
