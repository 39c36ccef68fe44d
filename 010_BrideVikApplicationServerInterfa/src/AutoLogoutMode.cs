/*
 * Auto logout mode with a single value, Disabled, which is also the default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum AutoLogoutMode
    {
        Disabled
    }
}
