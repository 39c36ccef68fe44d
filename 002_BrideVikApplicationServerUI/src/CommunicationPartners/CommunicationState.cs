/*
 * Pairs the up, down or error flag of a diagram unit or connection with a describing text. Both
 * are set once in the constructor.
 */
namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public sealed class CommunicationState
    {
        public CommunicationState(CommunicationStateType type, string description)
        {
            Type = type;
            Description = description;
        }

        public CommunicationStateType Type { get; }

        public string Description { get; }
    }
}
