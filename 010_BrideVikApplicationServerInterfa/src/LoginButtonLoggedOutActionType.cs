/*
 * Action choices for a logged-out login button; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LoginButtonLoggedOutActionType
    {
        Default
    }
}
