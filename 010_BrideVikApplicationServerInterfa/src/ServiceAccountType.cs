/*
 * Service account kind: local system or a domain user.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ServiceAccountType
    {
        LocalSystem,
        UserOfDomain
    }
}
