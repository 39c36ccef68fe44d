/*
 * Outcome of removing a recipe: Failed or Succeeded.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeRemoveResultType
    {
        Failed,
        Succeeded
    }
}
