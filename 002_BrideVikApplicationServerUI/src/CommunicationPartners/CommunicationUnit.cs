using System.Collections.Generic;
using System.Threading;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// One box of the diagram. A null state shows no state icon.
    /// </summary>
    public sealed class CommunicationUnit
    {
        private static long s_LastId;

        public CommunicationUnit(string title, string subTitle, IEnumerable<CommunicationUnitProperty> properties, CommunicationUnitLocation location, CommunicationState state = null, bool isHighlighted = false)
        {
            Id = Interlocked.Increment(ref s_LastId);
            Title = title;
            SubTitle = subTitle;
            Properties = properties;
            Location = location;
            State = state;
            IsHighlighted = isHighlighted;
        }

        /// <summary>Unique in the process, so connections find their panels.</summary>
        public long Id { get; }

        public string Title { get; }

        public string SubTitle { get; }

        public IEnumerable<CommunicationUnitProperty> Properties { get; }

        public CommunicationUnitLocation Location { get; }

        public CommunicationState State { get; }

        public bool IsHighlighted { get; }
    }
}
