/*
 * Shape kinds; the single member is Default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ShapeType
    {
        Default
    }
}
