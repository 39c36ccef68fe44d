using System.Globalization;
using System.Text;

namespace BrideVik.App
{
    public static class HtmlColorCreator
    {
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <returns>The CSS hex color value.</returns>
        public static string FromRgb(byte r, byte g, byte b)
        {
            return GetHtmlColor(new[]
            {
                r,
                g,
                b
            });
        }

        /// <param name="a">Alpha</param>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <returns>The CSS hex color value.</returns>
        public static string FromArgb(byte a, byte r, byte g, byte b)
        {
            return GetHtmlColor(new[]
            {
                a,
                r,
                g,
                b
            });
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits after "#", in array order. FromRgb(255, 8, 0)
        /// gives "#FF0800". FromArgb puts alpha first, so (128, 255, 0, 0) gives "#80FF0000".
        /// </summary>
        private static string GetHtmlColor(byte[] bytes)
        {
            var sb = new StringBuilder("#");
            foreach (byte byteValue in bytes)
            {
                // PadLeft keeps small values two digits wide, e.g. 8 gives "08".
                sb.Append(byteValue.ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0'));
            }

            return sb.ToString();
        }
    }
}
