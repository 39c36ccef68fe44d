// Stand-in for SkiaSharp.Views.WPF.WPFExtensions (SkiaSharp.Views): colour conversion from WPF to SkiaSharp.
using System.Windows.Media;

namespace SkiaSharp.Views.WPF
{
    public static class WPFExtensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(color.R, color.G, color.B, color.A);
        }
    }
}
