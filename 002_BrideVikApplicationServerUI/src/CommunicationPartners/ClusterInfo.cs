/*
 * Immutable value pairing a cluster's bounding rectangle with its horizontal and vertical location
 * types, all fixed in the constructor.
 */
using System.Windows;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public class ClusterInfo
    {
        public Rect ClusterRect { get; }

        public CommunicationUnitLocationType Horizontal { get; }

        public CommunicationUnitLocationType Vertical { get; }

        public ClusterInfo(CommunicationUnitLocationType horizontal, CommunicationUnitLocationType vertical, Rect clusterRect)
        {
            Horizontal = horizontal;
            Vertical = vertical;
            ClusterRect = clusterRect;
        }
    }
}
