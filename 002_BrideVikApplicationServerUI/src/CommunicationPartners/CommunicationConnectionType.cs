namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// Moves a line up or down, so two lines between the same units do not overlap.
    /// </summary>
    public enum CommunicationConnectionType
    {
        Normal,
        MoveUpper,
        MoveLower
    }
}
