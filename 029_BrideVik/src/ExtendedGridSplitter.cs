/*
 * A GridSplitter drawn in a theme color with no border. Its static defaults give a thickness of 5
 * both as a plain double and as a pixel GridLength, so grid row and column definitions can use the
 * same size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrideVik.Styles;

namespace BrideVik
{
	public class ExtendedGridSplitter : GridSplitter
	{
		#region Public Properties

		public static double DefaultWidth
		{
			get { return 5; }
		}

		public static GridLength DefaultGridLengthWidth
		{
			get { return new GridLength(DefaultWidth); }
		}

		public static double DefaultHeight
		{
			get { return 5; }
		}

		public static GridLength DefaultGridLengthHeight
		{
			get { return new GridLength(DefaultHeight); }
		}

		#endregion

		#region Public Constructors

		public ExtendedGridSplitter()
		{
			Background = new SolidColorBrush(Theme.UnifiedEColor);
			BorderThickness = new Thickness(0);
		}

		#endregion
	}
}
