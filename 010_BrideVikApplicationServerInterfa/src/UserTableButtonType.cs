/*
 * User table button kinds; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UserTableButtonType
    {
        Default
    }
}
