/*
 * Label choices for a logged-in login button; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LoginButtonLoggedInLabelType
    {
        Default
    }
}
