/*
 * A TextBlock used as a label. It trims overflowing text with an ellipsis and sets its padding and
 * alignment from its position relative to the labelled control.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
	public class ExtendedLabel : TextBlock
	{
		#region Public Properties

		public static readonly DependencyProperty PositionTypeProperty = DependencyProperty.Register("PositionType", typeof(ExtendedLabelPositionType), typeof(ExtendedLabel), new PropertyMetadata(ExtendedLabelPositionType.Top, PositionTypePropertyChangedCallback));
		public ExtendedLabelPositionType PositionType
		{
			get { return (ExtendedLabelPositionType)GetValue(PositionTypeProperty); }
			set { SetValue(PositionTypeProperty, value); }
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Left places the label beside the control: 6 units of right padding and vertical
		/// centering. Any other position puts it above the control with 2 units of bottom padding.
		/// Switching away from Left leaves the vertical alignment centered.
		/// </summary>
		private static void PositionTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var context = (ExtendedLabel)d;
			if (context.PositionType == ExtendedLabelPositionType.Left)
			{
				context.Padding = new Thickness(0, 0, 6, 0);
				context.VerticalAlignment = VerticalAlignment.Center;
			}
			else
			{
				context.Padding = new Thickness(0, 0, 0, 2);
			}
		}

		#endregion

		#region Public Constructors

		public ExtendedLabel()
		{
			// Matches the padding for the default Top position, because the callback does not run
			// for a default value.
			this.Padding = new Thickness(0, 0, 0, 2);
			this.TextTrimming = TextTrimming.CharacterEllipsis;
		}

		#endregion
	}
}
