// Stand-in for WpfScreenHelper.Screen: WPF's SystemParameters describe one primary screen (bounds and working area in
// device-independent pixels), which is the screen list this stand-in reports.
using System.Collections.Generic;
using System.Windows;

namespace WpfScreenHelper
{
    public class Screen
    {
        private static readonly Screen s_Primary = new Screen();

        public static IEnumerable<Screen> AllScreens => new[] { PrimaryScreen };

        public static Screen PrimaryScreen => s_Primary;

        public bool Primary => true;

        public string DeviceName => "DISPLAY1";

        public Rect Bounds => new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

        public Rect WorkingArea => SystemParameters.WorkArea;
    }
}
