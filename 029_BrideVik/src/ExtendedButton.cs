/*
 * A Button with fixed padding and its own style, whose only trigger sets opacity to 0.8 while the
 * button is pressed. Because the style is assigned locally in the constructor, it takes the place
 * of any implicit Button style.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrideVik
{
	public class ExtendedButton : Button
	{
		public ExtendedButton()
		{
			this.Padding = new Thickness(6, 2, 6, 2);

			Style buttonStyle = new Style(typeof(Button));

			var pressedTrigger = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
			pressedTrigger.Setters.Add(new Setter(Button.OpacityProperty, 0.8));

			buttonStyle.Triggers.Add(pressedTrigger);

			Style = buttonStyle;
		}
	}
}
