/*
 * Whether a recipe dataset upgrade was needed and carried out.
 */
namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public enum DatasetUpgradeResultType
    {
        NotRequired,
        Upgraded,
    }
}
