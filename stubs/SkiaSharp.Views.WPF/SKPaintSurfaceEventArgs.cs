// Stand-in for SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs (SkiaSharp.Views): the surface to draw on and its size.
using System;

namespace SkiaSharp.Views.Desktop
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
