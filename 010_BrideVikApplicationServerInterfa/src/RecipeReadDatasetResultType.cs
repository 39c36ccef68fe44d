namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeReadDatasetResultType
    {
        Succeeded,
        Failed,
        UnknownDataset
    }
}
