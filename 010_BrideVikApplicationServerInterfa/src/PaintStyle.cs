/*
 * Paint style choices; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum PaintStyle
    {
        Default
    }
}
