/*
 * Registration results: success, not allowed, missing device name, taken user name, or encryption
 * failure.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RegistrationResultErrorType
    {
        Success,
        RegistrationNotAllowed,
        MissingDeviceNameError,
        UserNameIsAlreadyTaken,
        CouldNotEncryptRegistrationAnswer
    }
}
