/*
 * Serves the folder and dataset operations for one recipe type. Most calls check their arguments
 * for null and pass the shared IRecipeTypeContext to static RecipeStorageUtilities methods.
 * Activation and the reading of the active dataset go to an ActiveDatasetManager built from the
 * same context. Removing a folder or dataset locks that manager, so the active-dataset check and
 * the removal run as one step against other code that locks the same object.
 */
using System;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	sealed class RecipeTypeManager
	{
		private readonly IRecipeTypeContext m_Context;
		private readonly ActiveDatasetManager m_ActiveDatasetManager;

		/// <summary>
		/// Guards only the storage timestamp read below; the other methods in this class use the
		/// ActiveDatasetManager instance as their lock instead.
		/// </summary>
		private readonly object m_ModifiedOnLock = new object();
		/// <summary>
		/// Reads the timestamp from RecipeInfoProvider each time it is called; nothing is cached
		/// here.
		/// </summary>
		public DateTime StorageModifiedOnUtc
		{
			get
			{
				lock (m_ModifiedOnLock)
				{
					return m_Context.RecipeInfoProvider.GetModifiedOnUtc();
				}
			}
		}

		public RecipeTypeManager([NotNull] IRecipeTypeContext context)
		{
			m_Context = context ?? throw new ArgumentNullException(nameof(context));

			// The manager shares the context with this class, so activation and the storage calls
			// work on the same recipe type and base path.
			m_ActiveDatasetManager = new ActiveDatasetManager(context);
		}
		/// <summary>
		/// Exposed internally so other code can lock on or query the same manager instance that the
		/// removal methods use.
		/// </summary>
		internal ActiveDatasetManager ActiveDatasetManager => m_ActiveDatasetManager;

		public GetAllFoldersResult GetAllFolders()
		{
			return RecipeStorageUtilities.GetAllFolders(m_Context);
		}

		public RecipeCreateResult CreateFolder([NotNull] string folderName, string storageType)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.CreateFolder(m_Context, folderName, storageType);
		}

		public RecipeEditResult EditFolder([NotNull] string folderName, string newStorageType)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.EditFolder(m_Context, folderName, newStorageType);
		}

		public RecipeRemoveResult RemoveFolder([NotNull] string folderName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			// Holding this lock while checking and removing keeps the folder check and the
			// deletion together for code that locks the same object.
			lock (m_ActiveDatasetManager)
			{
				// String == is ordinal and case-sensitive, so a folder name that differs only in
				// case from the active one is not blocked here.
				if (m_ActiveDatasetManager.FolderName == folderName)
				{
					return new RecipeRemoveResult()
					{
						ResultType = RecipeRemoveResultType.Failed,
						ErrorText = "Can't remove folder while dataset is active from this folder."
					};
				}

				return RecipeStorageUtilities.RemoveFolder(m_Context, folderName);
			}
		}

		public GetAllDatasetNamesResult GetAllDatasetNames([NotNull] string folderName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.GetAllDatasetNames(m_Context, folderName);
		}

		public RecipeDatasetInfosResult GetAllDatasetVersionInfos([NotNull] string folderName, [NotNull] string datasetName)
		{
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.GetAllDatasetVersionInfos(m_Context, folderName, datasetName);
		}

		public RecipeDatasetInfosResult GetAllLatestDatasetVersionInfos([NotNull] string folderName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.GetAllLatestDatasetVersionInfos(m_Context, folderName);
		}

		public RecipeDatasetInfosResult GetAllDatasetInfos([NotNull] string folderName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));

			return RecipeStorageUtilities.GetAllDatasetInfos(m_Context, folderName);
		}

		/// <summary>
		/// After the null checks, all values are passed through unchanged; version, comments,
		/// description and executedBy may be null. The final false argument is fixed for this entry
		/// point.
		/// </summary>
		public RecipeCreateResult CreateOrSaveDataset([NotNull] string folderName, [NotNull] string datasetName, int? version, bool shouldOverride, string newComment, string newDescription, [NotNull] RecipeDatasetParametersData newParameters, string executedBy)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			if (newParameters == null) throw new ArgumentNullException(nameof(newParameters));

			return RecipeStorageUtilities.CreateOrSaveDataset(m_Context, folderName, datasetName, version, shouldOverride, newComment, newDescription, newParameters, executedBy, false);
		}

		public RecipeRemoveResult RemoveDataset([NotNull] string folderName, [NotNull] string datasetName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));

			lock (m_ActiveDatasetManager)
			{
				// Both names must match before removal is refused; a dataset with the same name in
				// another folder can still be removed.
				if (m_ActiveDatasetManager.DatasetName == datasetName && m_ActiveDatasetManager.FolderName == folderName)
				{
					return new RecipeRemoveResult
					{
						ResultType = RecipeRemoveResultType.Failed,
						ErrorText = "Can't remove dataset while dataset is active."
					};
				}

				var result = RecipeStorageUtilities.RemoveDataset(m_Context, folderName, datasetName);

				return result;
			}
		}

		public GetNextDatasetVersionResult GetNextDatasetVersion([NotNull] string folderName, [NotNull] string datasetName)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));

			return RecipeStorageUtilities.GetNextDatasetVersion(m_Context, folderName, datasetName);
		}

		public ReadDatasetResult ReadDataset([NotNull] string folderName, [NotNull] string datasetName, int? version, bool readStoredAdjustedDataset)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));

			return RecipeStorageUtilities.ReadDataset(m_Context, folderName, datasetName, version, readStoredAdjustedDataset);
		}

		public HasAdjustedDatasetResult HasAdjustedDataset([NotNull] string folderName, [NotNull] string datasetName, int? version)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));

			// This entry point always passes true as the last argument; ReadDataset takes its flag
			// from the caller instead.
			return RecipeStorageUtilities.HasAdjustedDataset(m_Context, folderName, datasetName, version, true);
		}

		public ReadActiveDatasetResult ReadActiveDataset()
		{
			return m_ActiveDatasetManager.ReadActiveDataset();
		}

		/// <summary>
		/// Only the folder and dataset names are checked for null; parameters defaults to null and
		/// goes to the active dataset manager together with the mode, version and texts.
		/// </summary>
		public ActivateDatasetResult ActivateDataset([NotNull] string folderName, [NotNull] string datasetName, string description, string comment, int? version, DatasetActivationMode loadMode, string executedBy, RecipeDatasetParametersData parameters = null)
		{
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));

			return m_ActiveDatasetManager.ActivateDataset(folderName, datasetName, description, comment, version, loadMode, executedBy, parameters);
		}

		public ReadDatasetParametersFromDataPointsResult ReadDatasetParametersFromDataPoints()
		{
			return m_ActiveDatasetManager.ReadDatasetParametersFromDataPoints();
		}

	}


}
