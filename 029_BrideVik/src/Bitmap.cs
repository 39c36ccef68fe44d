using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideVik
{
    /// <summary>
    /// Image shown at its own pixel size and snapped to device pixels, so icons stay sharp.
    /// </summary>
    public class Bitmap : Image
    {
        public Bitmap()
        {
            Stretch = Stretch.None;
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }
    }
}
