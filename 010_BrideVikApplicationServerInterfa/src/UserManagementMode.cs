/*
 * User management modes: none local, local, or an identity provider.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UserManagementMode
    {
        NoLocalUserManagement,
        LocalUserManagement,
        IdentityProvider
    }
}
