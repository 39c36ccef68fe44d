/*
 * Result of a control password change; Successfull is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ChangeControlPasswordResultType
    {
        Successfull,
        WrongOldPinPassword,
        PinPasswordDoesNotComplyPasswordPolices
    }
}
