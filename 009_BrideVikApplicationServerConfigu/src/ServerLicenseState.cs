/*
 * Lists licence check results; Unknown is the zero value and Succeeded is last, so code must
 * compare against Succeeded explicitly instead of treating zero as success.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum ServerLicenseState
    {
        Unknown,
        LicenseExpired,
        RelayNotSupported,
        TooManyApplications,
        TooManyUsers,
        OnlyOfflineServerModeAllowed,
        OfflineServerLoginRequired,
        AppManagerVersionNotSupported,
        OnlyOfflineModeSupportedByLicense,
        Succeeded
    }
}
