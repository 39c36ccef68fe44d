using System.Collections.Generic;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// The reachability diagram: units, the connections between them and the notes below.
    /// </summary>
    public sealed class CommunicationArea
    {
        public CommunicationArea(IEnumerable<CommunicationUnit> units, IEnumerable<CommunicationConnection> connections, IEnumerable<CommunicationAreaNote> notes)
        {
            Units = units;
            Connections = connections;
            Notes = notes;
        }

        public IEnumerable<CommunicationUnit> Units { get; }

        public IEnumerable<CommunicationConnection> Connections { get; }

        public IEnumerable<CommunicationAreaNote> Notes { get; }
    }
}
