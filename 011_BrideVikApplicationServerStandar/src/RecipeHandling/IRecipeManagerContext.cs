/*
 * Services a recipe manager relies on: data point value access, the datasets directory, diagnosis,
 * and string settings at three scopes. Each scope has a getter that falls back to a given default
 * and a setter. General settings take only a key, type settings add the recipe type, and folder
 * settings add both type and folder.
 */
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public interface IRecipeManagerContext
    {
        ISimpleDataPointValueAccess SimpeDataPointValueAccess { get; }

        string RecipesDatasetsDirectory { get; }

        IDiagnosisAccess DiagnosisAccess { get; }

        string GetGeneralValueOrDefault(string key, string defaultValue);

        string GetRecipeTypeValueOrDefault(string recipeType, string key, string defaultValue);

        string GetRcipeTypeFolderValueOrDefault(string recipeType, string recipeFolder, string key, string defaultValue);

        void SetGeneralValue(string key, string newValue);

        void SetRecipeTypeValue(string recipeType, string key, string newValue);

        void SetRecipeTypeFolderValue(string recipeType, string recipeFolder, string key, string newValue);
    }
}
