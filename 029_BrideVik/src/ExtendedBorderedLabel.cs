/*
 * A themed one-pixel border that holds an ExtendedLabel placed on the left and vertically
 * centered. Its Text dependency property is copied into the inner label, and TextChanged is raised
 * on every copy. The inner label becomes the child only on the first Loaded event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrideVik.Styles;

namespace BrideVik
{
	public class ExtendedBorderedLabel : Border
	{
		#region Private Fields

		private readonly ExtendedLabel m_ExtendedLabel;

		#endregion

		#region Public Events

		public event EventHandler TextChanged;

		#endregion

		#region Public Properties

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExtendedBorderedLabel), new PropertyMetadata(null, TextPropertyChangedCallback));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		#endregion

		#region Public Constructors

		public ExtendedBorderedLabel()
		{
			m_ExtendedLabel = new ExtendedLabel
			{
				PositionType = ExtendedLabelPositionType.Left,
				VerticalAlignment = VerticalAlignment.Center,
				Padding = new Thickness(4.0, 0.0, 0.0, 0.0)
			};

			// The handler removes itself on the first load, so later Loaded events do not assign
			// the child again.
			Loaded += ExtendedBorderedLabel_Loaded;

			BorderThickness = new Thickness(1);
			BorderBrush = Theme.ViewEditorBackgroundBrush;
			Background = Theme.ToolPanelBackgroundBrush;
			
			// Copies the initial text so the inner label starts in step with the property.
			UpdateText();
		}

		#endregion

		#region Private Methods

		private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var context = (ExtendedBorderedLabel)d;
			context.UpdateText();
		}

		private void ExtendedBorderedLabel_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= ExtendedBorderedLabel_Loaded;
			Child = m_ExtendedLabel;
			UpdateText();
		}

		private void UpdateText()
		{
			m_ExtendedLabel.Text = Text;
			
			// Raised from the constructor, from the first load and from each Text change, so
			// handlers can see the same text more than once.
			TextChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
