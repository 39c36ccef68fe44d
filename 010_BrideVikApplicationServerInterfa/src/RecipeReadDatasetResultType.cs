/*
 * Outcomes of reading a recipe dataset, including an unknown dataset.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeReadDatasetResultType
    {
        Failed,
        Succeeded,
        UnknownDataset
    }
}
