namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public sealed class CommunicationUnitLocation
    {
        public CommunicationUnitLocation(CommunicationUnitLocationType horizontalLocation, CommunicationUnitLocationType verticalLocation, bool canOverflowVertically, bool layoutHorizontallyInbetweenNext)
        {
            HorizontalLocation = horizontalLocation;
            VerticalLocation = verticalLocation;
            CanOverflowVertically = canOverflowVertically;
            LayoutHorizontallyInbetweenNext = layoutHorizontallyInbetweenNext;
        }

        public CommunicationUnitLocationType HorizontalLocation { get; }

        public CommunicationUnitLocationType VerticalLocation { get; }

        /// <summary>Stacked in one column with the other such units (the end points).</summary>
        public bool CanOverflowVertically { get; }

        /// <summary>Centred between its own cluster and the middle cluster of its row.</summary>
        public bool LayoutHorizontallyInbetweenNext { get; }

        /// <summary>Centred in its own cluster.</summary>
        public bool IsDefault => !CanOverflowVertically && !LayoutHorizontallyInbetweenNext;
    }
}
