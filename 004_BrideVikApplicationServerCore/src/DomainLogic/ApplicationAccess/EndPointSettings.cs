/*
 * Declares EndPointSettings, a class with no members or behaviour.
 */
namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    class EndPointSettings
    {
    }
}
