/*
 * A dialog window with the editor background and a visible border. It opens centered on its owner,
 * closes on Escape, stays off the taskbar and is activated when shown. It also provides static
 * default margins for dialog footers and group boxes.
 */
using System.Windows;

namespace BrideVik
{
	public class ExtendedDialogWindow : ExtendedWindow
	{
		public static Thickness DefaultFooterTopMargin { get; } = new Thickness(0, 8, 0, 0);
		public static Thickness DefaultGroupBoxTopMargin { get; } = new Thickness(0, 10, 0, 0);
		
		public ExtendedDialogWindow()
		{
			Background = Styles.Theme.EditorBackgroundBrush;
		
			IsDialogWindow = true;
			IsWindowBorderVisible = true;

			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			WindowService.SetEscapeClosesWindow(this, true);

			ShowInTaskbar = false;
			ShowActivated = true;
		}

		/// <summary>
		/// RemoveWindows11Corners runs only after the base initialization has finished.
		/// </summary>
		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			RemoveWindows11Corners();
		}
	}
}
