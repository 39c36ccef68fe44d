/*
 * Outcome states of an access; Succeeded is the zero default, and the other values name pending,
 * busy, unavailable, rights and error cases.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum AccessState
    {
        Succeeded,
        Pending,
        Busy,
        NotAvailable,
        Disabled,
        Failure,
        CommunicationError,
        OnlineDataPointChannelDoesNotExist,
        OnlineDataPointIsStillInitializing,
        OperatorHasNoRights,
        ServiceIsOffline,
        AccessNotSupported
    }
}
