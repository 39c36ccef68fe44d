/*
 * Names the two image formats an image can use: PNG or SVG.
 */
namespace BrideVik
{
    public enum ExtendedImageFormatType
    {
        Png,
        Svg
    }
}
