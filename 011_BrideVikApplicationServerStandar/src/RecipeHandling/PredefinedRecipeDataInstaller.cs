/*
 * Copies the predefined storages and datasets of each configured recipe type onto disk, but only
 * when the configuration GUID differs from the one recorded in the general settings. The public
 * entry point compares the GUIDs and walks the recipe types. For each type it creates missing
 * storage folders, records their storage type in the folder settings and writes dataset files that
 * do not yet exist. After all types are done, the current GUID is recorded, so a later start with
 * the same configuration skips all of this. Errors are traced and written as the last general
 * error text of recipe management.
 */
using System;
using System.IO;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    internal static class PredefinedRecipeDataInstaller
    {
        /// <summary>
        /// With RecipeManagerContext this becomes the settings key General\LastConfigurationGuid.
        /// </summary>
        private const string LastConfigurationGuidKey = "LastConfigurationGuid";

        internal static void EnsurePredefinedDataInstalled(RecipeTypesData recipeTypesData, IRecipeManagerContext context)
        {
            // This is the static String.Equals, so two nulls compare equal. With no stored value
            // (default null) and a null configuration GUID, installation is skipped. A stored "A"
            // against a new "B" runs it.
            if (String.Equals(context.GetGeneralValueOrDefault(LastConfigurationGuidKey, null), recipeTypesData.ConfigurationGuid))
                return;

            // A failing recipe type is caught inside the per-type overload, so the remaining types
            // are still processed and the GUID below is still recorded.
            if (recipeTypesData.RecipeTypes != null)
                foreach (var recipeTypeData in recipeTypesData.RecipeTypes)
                    EnsurePredefinedDataInstalled(recipeTypeData, context);

            try
            {
                // The GUID is stored only after all types are processed. If storing fails, the
                // next start runs installation again, which only recreates what is missing,
                // because existing folders and files are skipped.
                context.SetGeneralValue(LastConfigurationGuidKey, recipeTypesData.ConfigurationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                LogGeneralError(context.DiagnosisAccess, exception.Message);
            }
        }

        /// <summary>
        /// One try covers all storages of the type. An exception in one storage or dataset stops
        /// the rest of this type but not the other types.
        /// </summary>
        private static void EnsurePredefinedDataInstalled(RecipeTypeData recipeTypeData, IRecipeManagerContext context)
        {
            try
            {
                if (recipeTypeData.PredefinedStorages != null)
                    foreach (var predefinedStorage in recipeTypeData.PredefinedStorages)
                    {
                        EnsureFolderCreated(recipeTypeData.Name, predefinedStorage, context);

                        if (predefinedStorage.Datasets != null)
                            foreach (var predefinedDataset in predefinedStorage.Datasets)
                            {
                                // With versioning enabled, a predefined dataset is written as
                                // version 0; otherwise null is passed and BuildDatasetFilePath
                                // builds the name from that.
                                int? version = null;
                                if (recipeTypeData.EnableDatasetVersioning)
                                    version = 0;

                                EnsureDatasetCreated(recipeTypeData.Name, recipeTypeData.Version, predefinedStorage.Name, version, predefinedDataset, context);
                            }
                    }
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                LogGeneralError(context.DiagnosisAccess, exception.Message);
            }
        }

        /// <summary>
        /// The created and modified stamps come from two separate DateTime.UtcNow reads, so they
        /// can differ slightly. Both user fields stay null.
        /// </summary>
        private static RecipeDatasetData CreateRecipeDatasetData(string recipeTypeName, string recipeTypeVersion, RecipeDatasetParametersData datasetParameters, string description, string comment)
        {
            return new RecipeDatasetData
            {
                RecipeType = recipeTypeName,
                RecipeTypeVersion = recipeTypeVersion,

                Comment = comment,
                Description = description,

                CreatedOnUtc = DateTime.UtcNow,
                CreatedBy = null,

                ModifiedOnUtc = DateTime.UtcNow,
                ModifiedBy = null,

                Parameters = datasetParameters
            };
        }

        private static void EnsureDatasetCreated(string recipeTypeName, string recipeTypeVersion, string folderName, int? version, RecipeTypePredefinedDatasetData dataset, IRecipeManagerContext context)
        {
            var filePath = RecipeFilePathUtilities.BuildDatasetFilePath(context.RecipesDatasetsDirectory, recipeTypeName, folderName, dataset.Name, version, false);
            // A file already at the path is left as it is, so a dataset on disk, changed or not,
            // is never replaced by the predefined content.
            if (File.Exists(filePath))
                return;

            var datasetData = CreateRecipeDatasetData(recipeTypeName, recipeTypeVersion, dataset.Parameters, dataset.Description, dataset.Comment);
            DatasetFileHandler.SaveDatasetFile(filePath, datasetData);
        }

        private static void EnsureFolderCreated(string recipeTypeName, RecipeTypePredefinedStorageData storage, IRecipeManagerContext context)
        {
            var storageDirectory = RecipeFilePathUtilities.BuildStorageFolderDirectory(context.RecipesDatasetsDirectory, recipeTypeName, storage.Name);
            // The storage type setting is written only when the folder itself is created here. A
            // folder that already exists keeps whatever storage type is recorded for it.
            if (Directory.Exists(storageDirectory))
                return;

            Directory.CreateDirectory(storageDirectory);
            context.SetRecipeTypeFolderValue(recipeTypeName, storage.Name, "StorageType", storage.StorageType);
        }

        /// <summary>
        /// Sets the last error text on the recipe management root object with local time. Unlike
        /// RecipeHandlingHelper.SetError, it takes no lock and registers no active error.
        /// </summary>
        private static void LogGeneralError(IDiagnosisAccess diagnosisAccess, string message)
        {
            var rootObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.RecipeManagement, null);
            rootObject.SetPropertyValue((int)RecipeManagementPropertyIdType.GeneralLastErrorText, DateTime.Now, message);
        }
    }
}
