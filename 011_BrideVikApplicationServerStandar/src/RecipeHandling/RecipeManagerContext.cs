/*
 * Gives the recipe manager its dataset directory, data point access, diagnosis access and a
 * settings store kept in RecipeConfigurations.xml under the recipe base path. Each get or set
 * builds a backslash-separated key from a fixed prefix and its arguments and passes it to the
 * settings manager. Examples are General\LastConfigurationGuid, RecipeType\<type>\<key> and
 * RecipeType\<type>\<folder>\StorageType.
 */
using System;
using System.IO;

using BrideVik.ApplicationServer.Standard.SimpleSettings;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public class RecipeManagerContext: IRecipeManagerContext
    {
        /// <summary>
        /// All general, recipe type and folder values go through this one store, separated only by
        /// their key prefixes.
        /// </summary>
        private readonly ISimpleSettingsAccess m_Settings;

        public ISimpleDataPointValueAccess SimpeDataPointValueAccess { get; }
        public string RecipesDatasetsDirectory { get; }

        public IDiagnosisAccess DiagnosisAccess { get; }

        /// <summary>
        /// The caller's default is passed straight through; the installer passes null here.
        /// </summary>
        public string GetGeneralValueOrDefault(string key, string defaultValue) 
        {
            return m_Settings.GetValueOrDefault(BuildGeneralKey(key), false, defaultValue);
        }

        public string GetRecipeTypeValueOrDefault(string recipeType, string key, string defaultValue) 
        {
            return m_Settings.GetValueOrDefault(BuildRecipeTypeKey(recipeType, key), false, defaultValue);
        }

        public string GetRcipeTypeFolderValueOrDefault(string recipeType, string recipeFolder, string key, string defaultValue) 
        {
            return m_Settings.GetValueOrDefault(BuildRecipeTypeFolderKey(recipeType, recipeFolder, key), false, defaultValue);
        }

        public void SetGeneralValue(string key, string newValue) 
        {
            m_Settings.SetValue(BuildGeneralKey(key), newValue, false);
        }

        public void SetRecipeTypeValue(string recipeType, string key, string newValue)
        {
            m_Settings.SetValue(BuildRecipeTypeKey(recipeType, key), newValue, false);
        }

        /// <summary>
        /// The installer writes the StorageType of each newly created predefined folder through
        /// this method.
        /// </summary>
        public void SetRecipeTypeFolderValue(string recipeType, string recipeFolder, string key, string newValue)
        {
            m_Settings.SetValue(BuildRecipeTypeFolderKey(recipeType, recipeFolder, key), newValue, false);
        }

        public RecipeManagerContext(ISimpleDataPointValueAccess simpeDataPointValueAccess, string recipeBasePath, IDiagnosisAccess diagnosisAccess) 
        {
            SimpeDataPointValueAccess = simpeDataPointValueAccess;
            // For a recipe base path Base, datasets go to Base\Datasets and settings to
            // Base\RecipeConfigurations.xml.
            RecipesDatasetsDirectory = Path.Combine(recipeBasePath, RecipeManager.DatasetsFolderName);

            var recipeConfigurationsFilePath = Path.Combine(recipeBasePath, RecipeManager.RecipeConfigurationsFileName);

            DiagnosisAccess = diagnosisAccess;

            // The settings manager is created last, and only the file path is computed here;
            // nothing in this constructor touches the file itself.
            m_Settings = new SimpleSettingsManager(recipeConfigurationsFilePath);
        }

        private static string BuildGeneralKey(string key) 
        {
            // For key LastConfigurationGuid this gives General\LastConfigurationGuid.
            return String.Concat("General", "\\", key);
        }

        private static string BuildRecipeTypeKey(string recipeType, string key) 
        {
            return String.Concat("RecipeType", "\\", recipeType, "\\", key);
        }

        private static string BuildRecipeTypeFolderKey(string recipeType, string recipeFolder, string key) 
        {
            // For instance, type Mix, folder Main and key StorageType give
            // RecipeType\Mix\Main\StorageType. This shares the RecipeType\Mix prefix with that
            // type's own keys.
            return String.Concat("RecipeType", "\\", recipeType, "\\", recipeFolder, "\\", key);
        }
    }
}
