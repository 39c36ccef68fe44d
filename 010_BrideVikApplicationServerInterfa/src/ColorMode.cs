/*
 * Color mode, either Static or Empty; Empty is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ColorMode
    {
        Empty,
        Static
    }
}
