/*
 * Result of listing installed applications: Success or Unauthorized.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum GetInstalledApplicationsResultType
    {
        Success,
        Unauthorized
    }
}
