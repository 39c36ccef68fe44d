/*
 * Outcomes of creating a recipe: failed, succeeded, or already placed.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeCreateResultType
    {
        Failed,
        Succeeded,
        AlreadyPlaced
    }
}
