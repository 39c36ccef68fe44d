/*
 * Login button kinds; the single member is Default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LoginButtonType
    {
        Default
    }
}
