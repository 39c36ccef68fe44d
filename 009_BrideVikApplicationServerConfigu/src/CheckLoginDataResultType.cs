/*
 * Outcome of a login data check: success, offline-only login allowed, or an unexpected error.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum CheckLoginDataResultType
    {
        Succeeded,
        OnlyOfflineLoginAllowed,
        UnexpectedError
    }
}
