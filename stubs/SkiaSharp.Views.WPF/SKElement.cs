// Stand-in for SkiaSharp.Views.WPF.SKElement (SkiaSharp.Views): raises PaintSurface on a SkiaSharp surface laid over a
// WriteableBitmap of the element's size in device pixels, then draws that bitmap.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF
{
    public class SKElement : FrameworkElement
    {
        private WriteableBitmap m_Bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool IgnorePixelScaling { get; set; }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Unlike SkiaSharp's SKElement, which skips painting in the designer, this one paints
            // in design mode too.
            var scale = IgnorePixelScaling ? new Vector(1, 1) : GetPixelScale();
            var width = (int)(ActualWidth * scale.X);
            var height = (int)(ActualHeight * scale.Y);
            if (width <= 0 || height <= 0)
                return;

            if (m_Bitmap == null || m_Bitmap.PixelWidth != width || m_Bitmap.PixelHeight != height)
                m_Bitmap = new WriteableBitmap(width, height, 96 * scale.X, 96 * scale.Y, PixelFormats.Pbgra32, null);

            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            m_Bitmap.Lock();
            try
            {
                using (var surface = SKSurface.Create(info, m_Bitmap.BackBuffer, m_Bitmap.BackBufferStride))
                {
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
                m_Bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                m_Bitmap.Unlock();
            }

            drawingContext.DrawImage(m_Bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        private Vector GetPixelScale()
        {
            var source = PresentationSource.FromVisual(this);
            var matrix = source?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
            return new Vector(matrix.M11, matrix.M22);
        }
    }
}
