/*
 * Pairs a checked value with an optional explaining text, such as an enum name or an error
 * message. Both are read-only.
 */
namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public sealed class CommunicationPartnerState<T>
    {
        public CommunicationPartnerState(T state, string stateDescription)
        {
            State = state;
            StateDescription = stateDescription;
        }

        public T State { get; }

        public string StateDescription { get; }
    }
}
