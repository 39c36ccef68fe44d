/*
 * Recipe table button kinds; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeTableButtonType
    {
        Default
    }
}
