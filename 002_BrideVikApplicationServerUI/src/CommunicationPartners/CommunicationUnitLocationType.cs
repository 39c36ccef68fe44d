namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// Column (from the operator device on the left) or row (from the top) of a diagram cluster.
    /// </summary>
    public enum CommunicationUnitLocationType
    {
        Near,
        Middle,
        Far
    }
}
