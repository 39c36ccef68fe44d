/*
 * Simple system button kinds; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum SimpleSystemButtonType
    {
        Default
    }
}
