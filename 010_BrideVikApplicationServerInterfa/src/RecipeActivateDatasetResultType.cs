/*
 * Outcomes of activating a recipe dataset, including cancelled and unknown dataset.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeActivateDatasetResultType
    {
        Error,
        Succeeded,
        Cancelled,
        UnknownDataset
    }
}
