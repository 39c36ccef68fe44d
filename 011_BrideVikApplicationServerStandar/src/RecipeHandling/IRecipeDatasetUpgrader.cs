/*
 * Upgrades the given recipe dataset parameters and reports whether an upgrade was required.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public interface IRecipeDatasetUpgrader
    {
        DatasetUpgradeResultType Upgrade(RecipeDatasetParametersData datasetParametersData);
    }
}
