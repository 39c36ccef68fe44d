/*
 * Builds summary records for recipe dataset files by reading the header of each original file in
 * parallel and marking the ones that have a matching adjusted file. Files whose header cannot be
 * read are dropped without notice, so the result holds only readable datasets, in no fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	internal static class DatasetInfoUtilities
	{
		public static RecipeDatasetInfo[] GetValidRecipeDatasetInfos(
			string[] originalFiles,
			string[] adjustedFiles,
			bool isVersioned
		)
		{
			var infos = new List<RecipeDatasetInfo>();
			// Files are paired by name without extension, so "A.rcp" matches "A.rcpa". The HashSet
			// uses the default case-sensitive string comparison.
			var availableAdjustedFilesWithoutExtension = new HashSet<string>(adjustedFiles.Select(a => Path.GetFileNameWithoutExtension(a)));
			
			System.Threading.Tasks.Parallel.ForEach(originalFiles, (string originalFilePath) => 
			{
				try
				{
					var fileInfo = DatasetFileHandler.ReadRecipeDatasetFileInfo(originalFilePath, isVersioned);
					var recipeInfo = GetDatasetInfo(fileInfo);

					var originalFileName = Path.GetFileNameWithoutExtension(originalFilePath);
					if(availableAdjustedFilesWithoutExtension.Contains(originalFileName))
					{
						recipeInfo.HasAdjustedDataset = true;
					}

					// List<T> is not thread-safe, so adds from the parallel workers are serialized
					// here. Workers finish in any order, so the result need not follow the order
					// of originalFiles.
					lock(infos)
					{
						infos.Add(recipeInfo);
					}
				}
				catch (Exception)
				{
					// ignore invalid config files
				}
			});
			return infos.ToArray();
		}

		public static RecipeDatasetInfo GetDatasetInfo(RecipeDatasetFileInfo fileInfo)
		{
			// Copies eight header fields. HasAdjustedDataset keeps its default, and the caller
			// sets it.
			return new RecipeDatasetInfo()
			{
				Name = fileInfo.Name,
				Description = fileInfo.Description,
				Version = fileInfo.Version,
				Comment = fileInfo.Comment,
				ModifiedBy = fileInfo.ModifiedBy,
				ModifiedOnUtc = fileInfo.ModifiedOnUtc,
				CreatedBy = fileInfo.CreatedBy,
				CreatedOnUtc = fileInfo.CreatedOnUtc
			};
		}
	}
}
