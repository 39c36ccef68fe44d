/*
 * Font weight choice for appearances: Normal or Bold.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum FontStyleType
    {
        Normal,
        Bold
    }
}
