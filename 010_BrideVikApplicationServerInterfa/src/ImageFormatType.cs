/*
 * Image file formats a description can name: Png or Svg.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ImageFormatType
    {
        Png,
        Svg
    }
}
