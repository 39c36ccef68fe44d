/*
 * Lazily builds and caches the version summaries of one dataset from its versioned directory,
 * where .rcp files are originals and .rcpa files are adjusted copies. The first GetDatasetInfos
 * call scans under a lock. Every later call returns the same cached object, including a failed
 * result, because this class never clears the field.
 */
using System;
using System.IO;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	internal sealed class DatasetRecipeDatasetInfoProvider
	{
		private readonly object m_CachesLock = new object();
		private readonly string m_BasePath;
		private readonly string m_RecipeTypeName;
		private readonly string m_FolderName;
		private readonly string m_DatasetName;

		private RecipeDatasetInfosResult m_DatasetInfos;

		public DatasetRecipeDatasetInfoProvider(string basePath, string recipeTypeName, string folderName, string datasetName)
		{
			m_BasePath = basePath;
			m_RecipeTypeName = recipeTypeName;
			m_FolderName = folderName;
			m_DatasetName = datasetName;
		}

		public RecipeDatasetInfosResult GetDatasetInfos()
		{
			lock(m_CachesLock)
			{
				// Null means the summaries have not been built yet. The lock stops concurrent
				// first calls from scanning twice.
				if(m_DatasetInfos == null)
				{
					m_DatasetInfos = CreateDatasetInfos();
				}
				return m_DatasetInfos;
			}
		}

		private RecipeDatasetInfosResult CreateDatasetInfos()
		{
			try
			{
				string versionedDatasetDir = RecipeFilePathUtilities.BuildVersionedDatasetDirectory(m_BasePath, m_RecipeTypeName, m_FolderName, m_DatasetName);

				string[] originalVersionFiles = new string[0];
				string[] adjustedVersionFiles = new string[0];

				// A missing directory is not an error: both arrays stay empty, and the result
				// succeeds with no datasets.
				if (Directory.Exists(versionedDatasetDir))
				{
					originalVersionFiles = SharedUtilities.GetFilesWithExactExtension(versionedDatasetDir, "rcp");
					adjustedVersionFiles = SharedUtilities.GetFilesWithExactExtension(versionedDatasetDir, "rcpa");
				}


				var datasetInfos = DatasetInfoUtilities.GetValidRecipeDatasetInfos(originalVersionFiles, adjustedVersionFiles, true);
				return new RecipeDatasetInfosResult() { IsSucceeded = true, DatasetInfos = datasetInfos };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeDatasetInfosResult() { IsSucceeded = false, ErrorText = ex.Message };
			}
		}
	}
}
