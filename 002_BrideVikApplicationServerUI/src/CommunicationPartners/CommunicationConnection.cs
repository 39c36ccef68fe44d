/*
 * Describes one arrow of the diagram between two units. It carries two label texts, an optional
 * state, and a type that shifts the line when two connections join the same units. All values are
 * fixed at construction.
 */
namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// An arrow from one unit to another, labelled with protocol and ports.
    /// </summary>
    public sealed class CommunicationConnection
    {
        /// <summary>
        /// State defaults to null and type to Normal. Neither unit is checked for null here.
        /// </summary>
        public CommunicationConnection(CommunicationUnit from, CommunicationUnit to, string title1, string title2, CommunicationState state = null, CommunicationConnectionType type = CommunicationConnectionType.Normal)
        {
            From = from;
            To = to;
            Title1 = title1;
            Title2 = title2;
            State = state;
            Type = type;
        }

        public CommunicationUnit From { get; }

        public CommunicationUnit To { get; }

        public string Title1 { get; }

        public string Title2 { get; }

        public CommunicationState State { get; }

        public CommunicationConnectionType Type { get; }
    }
}
