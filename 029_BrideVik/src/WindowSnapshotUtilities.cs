/*
 * Renders a window, or its content element, into a RenderTargetBitmap at 96 × scale DPI, and
 * writes a bitmap source to a PNG file. Pixel size is the element size in device-independent units
 * times scale, truncated to int. For example, an 800 × 600 window at the default 1.25 gives 1000 ×
 * 750 pixels at 120 DPI.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BrideVik;

public static class WindowSnapshotUtilities
{
    public static BitmapSource GetOuterImage(Window window, double scale = 1.25)
    {
        var dpi = 96 * scale;
        var pixelWidth = (int)(window.Width * dpi / 96);
        var pixelHeight = (int)(window.Height * dpi / 96);

        var rtb = new RenderTargetBitmap(
            pixelWidth: pixelWidth,
            pixelHeight: pixelHeight,
            dpiX: dpi,
            dpiY: dpi,
            pixelFormat: System.Windows.Media.PixelFormats.Pbgra32);

        rtb.Render(window);

        return rtb;
    }

    public static BitmapSource GetContentImage(Window window, double scale = 1.25)
    {
        if (window is null) { throw new ArgumentNullException(nameof(window)); }

        // Content must be a UIElement. Its RenderSize is used, so the bitmap has the size from the
        // last layout pass.
        var visual = (UIElement)window.Content;

        var dpi = 96 * scale;
        var pixelWidth = (int)(visual.RenderSize.Width * dpi / 96);
        var pixelHeight = (int)(visual.RenderSize.Height * dpi / 96);

        var rtb = new RenderTargetBitmap(
            pixelWidth: pixelWidth,
            pixelHeight: pixelHeight,
            dpiX: dpi,
            dpiY: dpi,
            pixelFormat: System.Windows.Media.PixelFormats.Pbgra32);

        rtb.Render(visual);

        return rtb;
    }

    public static void SaveBitmapAsPng(BitmapSource bitmapSource, string filePath)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

        // FileMode.Create overwrites any existing file at filePath.
        using (var stm = new FileStream(filePath, FileMode.Create))
        {
            encoder.Save(stm);
        }
    }

}
