using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrideVik
{
    /// <summary>
    /// Window base of the admin program: a dialog window has no minimize and maximize boxes, and a
    /// visible window border is drawn in the theme's border colour.
    /// </summary>
    public class ExtendedWindow : Window
    {
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_DONOTROUND = 1;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public ExtendedWindow()
        {
            SourceInitialized += (sender, args) =>
            {
                if (IsDialogWindow)
                {
                    this.HideMinimizeAndMaximizeButtons();
                }
            };
        }

        public bool IsDialogWindow { get; set; }

        public bool IsWindowBorderVisible
        {
            get { return BorderThickness.Left > 0; }
            set
            {
                BorderThickness = new Thickness(value ? 1 : 0);
                BorderBrush = value ? new System.Windows.Media.SolidColorBrush(Styles.Theme.WindowBorderColor) : null;
            }
        }

        /// <summary>
        /// Asks Windows 11 to draw square corners; older systems lack the attribute and ignore it.
        /// Before the handle exists the request waits for SourceInitialized.
        /// </summary>
        public void RemoveWindows11Corners()
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero)
            {
                SourceInitialized += (sender, args) => RemoveWindows11Corners();
                return;
            }

            try
            {
                int preference = DWMWCP_DONOTROUND;
                DwmSetWindowAttribute(handle, DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(int));
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
            }
        }
    }
}
