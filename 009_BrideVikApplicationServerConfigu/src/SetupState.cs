/*
 * Lists install states of a setup; Installed is the zero value, so an unset field reads as
 * Installed.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum SetupState
    {
        Installed,
        NotInstalled,
        Unknown
    }
}
