/*
 * Lists login outcomes; NotLoggedIn is the default, and every failure reason sits between it and
 * Succeeded, the last member, so success is tested by equality rather than by ordering.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum ServerLoginState
    {
        NotLoggedIn,
        MissingLoginData,
        InvalidServerName,
        NoInternet,
        LoginInProcess,
        WrongPassword,
        GatewayNotRegistered,
        GatewayNameAlreadyInUse,
        MissingLicense,
        LoginServerError,
        InvalidLicenseKey,
        OnlyOfflineLoginSupported,
        Succeeded
    }
}
