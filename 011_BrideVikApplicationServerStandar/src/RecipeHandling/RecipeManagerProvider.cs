/*
 * Holds an IRecipeManager set by Initialize after construction; RecipeManager is null until then,
 * and calling Initialize again replaces it.
 */
namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public sealed class RecipeManagerProvider : IRecipeManagerProvider
    {
        public IRecipeManager RecipeManager { get; private set; }

        public RecipeManagerProvider()
        {
        }

        public void Initialize(IRecipeManager recipeManager)
        {
            RecipeManager = recipeManager;
        }
    }
}
