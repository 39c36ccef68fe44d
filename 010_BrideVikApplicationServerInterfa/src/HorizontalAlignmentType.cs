/*
 * Horizontal alignment of content: Left, Center or Right.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum HorizontalAlignmentType
    {
        Left,
        Center,
        Right
    }
}
