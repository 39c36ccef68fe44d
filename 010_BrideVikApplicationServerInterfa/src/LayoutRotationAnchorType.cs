/*
 * Rotation anchor choices for a layout; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LayoutRotationAnchorType
    {
        Default
    }
}
