/*
 * Asynchronous recipe operations scoped by a recipe type string: folders within a type, datasets
 * within a folder, and versions of each dataset. Every method takes an optional nullable
 * CancellationToken that defaults to null and returns a result object instead of a bare value.
 * Datasets can be created or saved with an optional version and an override switch, read with or
 * without their stored adjusted form, and activated with a load mode and optional adjusted
 * parameters.
 */
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using System.Threading.Tasks;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public interface IRecipeManager
    {
        Task<GetAllFoldersResult> GetAllFoldersAsync(string recipeType, CancellationToken? cancellationToken = null);

        Task<RecipeCreateResult> CreateFolderAsync(string recipeType, [NotNull] string folderName, string storageType, CancellationToken? cancellationToken = null);

        Task<RecipeEditResult> EditFolderAsync(string recipeType, [NotNull] string folderName, string newStorageType, CancellationToken? cancellationToken = null);

        Task<RecipeRemoveResult> RemoveFolderAsync(string recipeType, [NotNull] string folderName, CancellationToken? cancellationToken = null);

        Task<GetAllDatasetNamesResult> GetAllDatasetNamesAsync(string recipeType, [NotNull] string folderName, CancellationToken? cancellationToken = null);

        Task<RecipeDatasetInfosResult> GetAllDatasetVersionInfosAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Covers every dataset in the folder, whereas GetAllDatasetVersionInfosAsync covers the
        /// versions of one named dataset.
        /// </summary>
        Task<RecipeDatasetInfosResult> GetAllLatestDatasetVersionInfosAsync(string recipeType, [NotNull] string folderName, CancellationToken? cancellationToken = null);

        Task<RecipeDatasetInfosResult> GetAllDatasetInfosAsync(string recipeType, [NotNull] string folderName, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Takes a nullable version, an override switch, comment and description texts, the
        /// non-null new parameter set, and an executedBy string.
        /// </summary>
        Task<RecipeCreateResult> CreateOrSaveDatasetAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, int? version, bool shouldOverride, string newComment, string description, [NotNull] RecipeDatasetParametersData newParameters, string executedBy, CancellationToken? cancellationToken = null);

        Task<RecipeRemoveResult> RemoveDatasetAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, CancellationToken? cancellationToken = null);

        Task<GetNextDatasetVersionResult> GetNextDatasetVersionAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, CancellationToken? cancellationToken = null);

        /// <summary>
        /// readStoredAdjustedDataset chooses between the plain dataset and its stored adjusted
        /// form; HasAdjustedDatasetAsync reports whether such a form exists.
        /// </summary>
        Task<ReadDatasetResult> ReadDatasetAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, int? version, bool readStoredAdjustedDataset, CancellationToken? cancellationToken = null);

        Task<HasAdjustedDatasetResult> HasAdjustedDatasetAsync(string recipeType, [NotNull] string folderName, [NotNull] string datasetName, int? version, CancellationToken? cancellationToken = null);

        Task<ReadActiveDatasetResult> ReadActiveDatasetAsync(string recipeType, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Activation combines folder, dataset name and nullable version with a
        /// DatasetActivationMode, texts for the action, and optional adjusted parameters.
        /// </summary>
        Task<ActivateDatasetResult> ActivateDatasetAsync(string recipeType, [NotNull] string folderName, string description, string comment, [NotNull] string datasetName, int? version, DatasetActivationMode loadMode, string executedBy, RecipeDatasetParametersData adjustedParameters, CancellationToken? cancellationToken = null );

        /// <summary>
        /// Reads dataset parameters for the recipe type from data points.
        /// </summary>
        Task<ReadDatasetParametersFromDataPointsResult> ReadDatasetParametersFromDataPointsAsync(string recipeType, CancellationToken? cancellationToken = null);
    }
}
