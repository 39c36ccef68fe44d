// Stand-in for Gma.QrCodeNet's WPF renderer (WriteableBitmapRenderer, FixedModuleSize, QuietZoneModules, ImageFormatEnum).
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }

    public enum ImageFormatEnum { BMP, GIF, JPEG, PNG, TIFF }

    public sealed class FixedModuleSize
    {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZone)
        {
            ModuleSize = moduleSize;
            QuietZone = (int)quietZone;
        }

        public int ModuleSize { get; }

        public int QuietZone { get; }
    }

    public sealed class WriteableBitmapRenderer
    {
        private readonly FixedModuleSize m_Size;
        private readonly Color m_Dark;
        private readonly Color m_Light;

        public WriteableBitmapRenderer(FixedModuleSize size, Color darkColor, Color lightColor)
        {
            m_Size = size;
            m_Dark = darkColor;
            m_Light = lightColor;
        }

        public WriteableBitmap Draw(BitMatrix matrix)
        {
            // The image is square and sized from Width alone; for a 21-module symbol, quiet zone
            // Four and module size 5, this gives (21 + 2 * 4) * 5 = 145 pixels per side.
            int modules = matrix.Width + 2 * m_Size.QuietZone;
            int pixels = modules * m_Size.ModuleSize;
            var buffer = new byte[pixels * pixels * 4];
            for (int py = 0; py < pixels; py++)
            {
                for (int px = 0; px < pixels; px++)
                {
                    int x = px / m_Size.ModuleSize - m_Size.QuietZone;
                    int y = py / m_Size.ModuleSize - m_Size.QuietZone;
                    // Pixels in the quiet zone fall outside the matrix and get the light colour.
                    bool dark = x >= 0 && y >= 0 && x < matrix.Width && y < matrix.Height && matrix[x, y];
                    var color = dark ? m_Dark : m_Light;
                    int i = (py * pixels + px) * 4;
                    buffer[i] = color.B;
                    buffer[i + 1] = color.G;
                    buffer[i + 2] = color.R;
                    buffer[i + 3] = color.A;
                }
            }

            var bitmap = new WriteableBitmap(pixels, pixels, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new System.Windows.Int32Rect(0, 0, pixels, pixels), buffer, pixels * 4, 0);
            return bitmap;
        }

        public void WriteToStream(BitMatrix matrix, ImageFormatEnum format, Stream stream)
        {
            BitmapEncoder encoder;
            switch (format)
            {
                case ImageFormatEnum.BMP: encoder = new BmpBitmapEncoder(); break;
                case ImageFormatEnum.GIF: encoder = new GifBitmapEncoder(); break;
                case ImageFormatEnum.JPEG: encoder = new JpegBitmapEncoder(); break;
                case ImageFormatEnum.TIFF: encoder = new TiffBitmapEncoder(); break;
                // Any value outside the enum falls back to PNG here.
                default: encoder = new PngBitmapEncoder(); break;
            }

            encoder.Frames.Add(BitmapFrame.Create(Draw(matrix)));
            encoder.Save(stream);
        }
    }
}
