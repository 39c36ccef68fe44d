/*
 * Lists whether registration is possible, allowed or timed out; NoRegistrationPossible is the
 * default value.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum RegistrationState
    {
        NoRegistrationPossible,
        RegistrationAllowed,
        RegistrationTimeout
    }
}
