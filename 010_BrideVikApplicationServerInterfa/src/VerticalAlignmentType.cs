/*
 * Vertical alignment choices: Top, Center or Bottom.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum VerticalAlignmentType
    {
        Top,
        Center,
        Bottom
    }
}
