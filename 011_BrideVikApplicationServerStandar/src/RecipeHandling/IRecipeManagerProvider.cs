/*
 * Gives access to the recipe manager instance.
 */
namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public interface IRecipeManagerProvider
    {
        IRecipeManager RecipeManager { get; }
    }
}
