/*
 * Display kinds of a recipe type parameter; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeTypeParameterDisplayType
    {
        Default
    }
}
