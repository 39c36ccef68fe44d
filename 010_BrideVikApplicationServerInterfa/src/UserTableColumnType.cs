/*
 * User table column kinds; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UserTableColumnType
    {
        Default
    }
}
