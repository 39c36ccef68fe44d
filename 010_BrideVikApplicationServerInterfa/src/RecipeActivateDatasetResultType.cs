namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeActivateDatasetResultType
    {
        Succeeded,
        Error,
        Cancelled,
        UnknownDataset
    }
}
