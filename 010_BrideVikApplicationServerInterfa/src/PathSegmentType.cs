/*
 * Path segment kinds; the single member is Default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum PathSegmentType
    {
        Default
    }
}
