/*
 * Lists element positioning choices; its only member is Default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ElementPositioningType
    {
        Default
    }
}
