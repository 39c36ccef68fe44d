/*
 * How a new recipe dataset starts: zeroed or with predefined values.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeTableCreateDatasetInitializationType
    {
        ZeroData,
        SetPredefinedValues
    }
}
