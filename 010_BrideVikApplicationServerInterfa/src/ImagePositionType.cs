/*
 * Image placement: Left, Right, or LeftOfTheText.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ImagePositionType
    {
        Left,
        Right,
        LeftOfTheText
    }
}
