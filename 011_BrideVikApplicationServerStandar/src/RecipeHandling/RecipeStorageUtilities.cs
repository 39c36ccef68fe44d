/*
 * Provides folder, dataset and version operations for one recipe type, with paths and settings
 * taken from an IRecipeTypeContext. The context supplies the base path, recipe type name,
 * settings, versioning flag, upgrader, parameter validation and the info providers that answer the
 * listing queries. Null required arguments throw. Most file-system failures are caught, traced and
 * returned as result objects carrying ErrorText. The delete operations first check, through
 * IsInsideDirectory, that the target resolves under the recipe-type directory. Several calls
 * accept only versioned or only unversioned recipe types and return a failed result otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	internal static class RecipeStorageUtilities
	{
		public static GetAllFoldersResult GetAllFolders([NotNull] IRecipeTypeContext context)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			// Listing goes through the context's info provider rather than scanning the disk here.
			return context.RecipeInfoProvider.GetFolders();
		}

		public static RecipeCreateResult CreateFolder(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			string storageType
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			var basePath = context.BasePath;
			var recipeType = context.RecipeType;
			try
			{
				string storageDir = RecipeFilePathUtilities.BuildStorageFolderDirectory(basePath, recipeType, folderName);
				// An existing directory returns AlreadyPlaced without touching the settings.
				if (Directory.Exists(storageDir))
				{
					return new RecipeCreateResult { ResultType = RecipeCreateResultType.AlreadyPlaced };
				}

				Directory.CreateDirectory(storageDir);
				context.Settings.GetRcipeTypeFolderValueOrDefault(folderName, "StorageType", storageType);

				return new RecipeCreateResult { ResultType = RecipeCreateResultType.Succeeded };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeCreateResult { ResultType = RecipeCreateResultType.Failed, ErrorText = ex.Message };
			}
		}

		public static RecipeEditResult EditFolder(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			string newStorageType
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			var basePath = context.BasePath;
			var recipeType = context.RecipeType;
			try
			{
				string storageDir = RecipeFilePathUtilities.BuildStorageFolderDirectory(basePath, recipeType, folderName);
				// Only the StorageType setting changes. The directory itself is left as it is.
				if (!Directory.Exists(storageDir))
				{
					return new RecipeEditResult { IsSucceeded = false, ErrorText = "Folder not found" };
				}
				context.Settings.SetRecipeTypeFolderValue(folderName, "StorageType", newStorageType);

				return new RecipeEditResult { IsSucceeded = true };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeEditResult { IsSucceeded = false, ErrorText = ex.Message };
			}
		}

		public static RecipeRemoveResult RemoveFolder(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			var basePath = context.BasePath;
			var recipeType = context.RecipeType;
			try
			{
				string storageDir = RecipeFilePathUtilities.BuildStorageFolderDirectory(basePath, recipeType, folderName);
				// If storageDir resolves to the recipe-type directory itself, it fails this check,
				// because the base carries a trailing separator that the path lacks. That
				// directory is therefore never removed here.
				if (!IsInsideDirectory(Path.Combine(basePath, recipeType), storageDir))
				{
					return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Failed, ErrorText = "Invalid folder name" };
				}
				// The recursive delete removes every dataset and version inside the folder.
				Directory.Delete(storageDir, true);
				return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Succeeded };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Failed, ErrorText = ex.Message };
			}
		}

		public static GetAllDatasetNamesResult GetAllDatasetNames([NotNull] IRecipeTypeContext context, [NotNull] string folderName)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			// The versioning flag is passed on so the folder provider can list names in the
			// matching layout.
			var result = context.RecipeInfoProvider.GetFolderProvider(folderName).GetDatasetNames(context.EnableDatasetVersioning);
			return result;
		}

		public static RecipeDatasetInfosResult GetAllDatasetVersionInfos([NotNull] IRecipeTypeContext context, [NotNull] string folderName, [NotNull] string datasetName)
		{
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			// Version listings exist only for versioned recipe types. Otherwise a failed result is
			// returned instead of an exception.
			if (!context.EnableDatasetVersioning)
			{
				return new RecipeDatasetInfosResult
				{
					IsSucceeded = false,
					ErrorText = "Recipe type does not support versions"
				};
			}
			return context.RecipeInfoProvider.GetFolderProvider(folderName).GetDatasetProvider(datasetName).GetDatasetInfos();
		}

		public static RecipeDatasetInfosResult GetAllLatestDatasetVersionInfos([NotNull] IRecipeTypeContext context, [NotNull] string folderName)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (!context.EnableDatasetVersioning)
			{
				return new RecipeDatasetInfosResult()
				{
					IsSucceeded = false,
					ErrorText = "Recipe type does not support versions"
				};
			}
			return context.RecipeInfoProvider.GetFolderProvider(folderName).GetLatestDatasetVersionInfos();
		}

		public static RecipeDatasetInfosResult GetAllDatasetInfos([NotNull] IRecipeTypeContext context, [NotNull] string folderName)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			// This is the inverse gate of the two methods above: flat listing is refused when
			// versioning is enabled.
			if (context.EnableDatasetVersioning)
			{
				return new RecipeDatasetInfosResult()
				{
					IsSucceeded = false,
					ErrorText = "This method is only supported for recipe types without versioning"
				};
			}
			return context.RecipeInfoProvider.GetFolderProvider(folderName).GetDatasetInfos();
		}

		public static RecipeCreateResult CreateOrSaveDataset(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			[NotNull] string datasetName,
			int? version,
			bool shouldOverride,
			string newComment,
			string newDescription,
			[NotNull] RecipeDatasetParametersData newParameters,
			string executedBy,
			bool saveAsAdjusted
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			if (newParameters == null) throw new ArgumentNullException(nameof(newParameters));
			if (context.EnableDatasetVersioning && !version.HasValue) throw new NotSupportedException("Recipe type is not versioned but version provided");

			string recipeType = context.RecipeType;
			string filePath = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, recipeType, folderName, datasetName, version, saveAsAdjusted);
			var createdOn = DateTime.UtcNow;
			var createdBy = executedBy;
			var modifiedOn = DateTime.UtcNow;
			var modifiedBy = executedBy;
			// Overwriting an unversioned original keeps its creation stamp. Creator and creation
			// time are copied from the existing file, and only the modified fields take the
			// current user and time. If the header cannot be read, the new values stay.
			if (!version.HasValue && shouldOverride && !saveAsAdjusted && File.Exists(filePath))
			{
				try
				{
					var fileInfo = DatasetFileHandler.ReadRecipeDatasetFileInfo(filePath, false);
					createdBy = fileInfo.CreatedBy;
					createdOn = fileInfo.CreatedOnUtc;
				}
				catch (Exception)
				{
					// ignore
				}
			}

			if (!shouldOverride)
			{
				// Starting at true means that if the existence check throws, the save is refused
				// as AlreadyPlaced instead of overwriting.
				var fileAlreadyExists = true;
				try
				{
					fileAlreadyExists = File.Exists(filePath);
				}
				catch (Exception)
				{
					// ignore
				}
				if (fileAlreadyExists)
				{
					return new RecipeCreateResult()
					{
						ErrorText = "File already exists",
						ResultType = RecipeCreateResultType.AlreadyPlaced
					};
				}
			}

			// For unversioned types, any stored adjusted file is removed before each save,
			// including a save of a new adjusted file. This delete is outside the try below, so an
			// I/O error here reaches the caller as an exception.
			if (!context.EnableDatasetVersioning)
			{
				string previousAdjustedPath = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, context.RecipeType, folderName, datasetName, null, true);
				if (File.Exists(previousAdjustedPath))
				{
					File.Delete(previousAdjustedPath); // a new version always uses a new file path
				}
			}
			var newDataset = new RecipeDatasetData()
			{
				RecipeType = context.RecipeType,
				RecipeTypeVersion = context.RecipeTypeVersion,
				Comment = newComment,
				Description = newDescription,
				CreatedOnUtc = createdOn.ToUniversalTime(),
				CreatedBy = createdBy,
				ModifiedOnUtc = modifiedOn.ToUniversalTime(),
				ModifiedBy = modifiedBy,
				Parameters = newParameters
			};
			try
			{
				// Only a failure during the write itself is turned into a Failed result.
				DatasetFileHandler.SaveDatasetFile(filePath, newDataset);

				return new RecipeCreateResult { ResultType = RecipeCreateResultType.Succeeded };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeCreateResult { ResultType = RecipeCreateResultType.Failed, ErrorText = ex.Message };
			}
		}

		public static RecipeRemoveResult RemoveDataset(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			[NotNull] string datasetName
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			try
			{
				var recipeTypeDir = Path.Combine(context.BasePath, context.RecipeType);
				// Versioned datasets live in their own directory under the folder. Both levels are
				// checked so that neither name can point outside its parent, and the whole version
				// directory is then deleted recursively.
				if (context.EnableDatasetVersioning)
				{
					var folderDir = Path.Combine(recipeTypeDir, folderName);
					var versionsDir = Path.Combine(folderDir, datasetName);
					if (!IsInsideDirectory(recipeTypeDir, folderDir) || !IsInsideDirectory(folderDir, versionsDir))
					{
						return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Failed, ErrorText = "Invalid folder or dataset name" };
					}
					Directory.Delete(versionsDir, true);
				}
				else
				{
					string originalPath = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, context.RecipeType, folderName, datasetName, null, false);
					string adjustedPath = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, context.RecipeType, folderName, datasetName, null, true);
					// Unversioned datasets are single files, original plus an optional adjusted
					// copy, and each path is checked against the recipe-type directory.
					if (!IsInsideDirectory(recipeTypeDir, originalPath) || !IsInsideDirectory(recipeTypeDir, adjustedPath))
					{
						return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Failed, ErrorText = "Invalid folder or dataset name" };
					}
					// File.Delete does not throw when the file is missing but its directory
					// exists, so removing an unknown dataset can still report Succeeded.
					File.Delete(originalPath);
					if (File.Exists(adjustedPath))
					{
						File.Delete(adjustedPath); // also delete post-processed version
					}
				}
				return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Succeeded };
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return new RecipeRemoveResult { ResultType = RecipeRemoveResultType.Failed, ErrorText = ex.Message };
			}
		}

		public static GetNextDatasetVersionResult GetNextDatasetVersion(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			[NotNull] string datasetName
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			if (!context.EnableDatasetVersioning)
			{
				return new GetNextDatasetVersionResult()
				{
					IsSucceeded = false,
					ErrorText = "This method is only supported for recipe types with versioning"
				};
			}
            // The next version is one past the highest version found on disk. For example, files
            // for versions 0, 2 and 5 give 6, and no files give -1 + 1 = 0. Gaps are not reused.
            var versionedFileDir = Path.Combine(context.BasePath, context.RecipeType, folderName, datasetName);
            var versions = GetAllDatasetVersions(versionedFileDir, datasetName);
			int lastVer = -1;
			if (versions.Length > 0)
			{
				lastVer = versions.Max();
			}
			return new GetNextDatasetVersionResult()
			{
				IsSucceeded = true,
				NextVersion = lastVer + 1
			};
		}

		public static HasAdjustedDatasetResult HasAdjustedDataset(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			[NotNull] string datasetName,
			int? version,
			bool areDetailsRequired
		)
		{
			try
			{
				// The adjusted path for the given version is checked. A null version selects the
				// unversioned adjusted file.
				var postProcessedFile = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, context.RecipeType, folderName, datasetName, version, true);
				var exists = File.Exists(postProcessedFile);
				// Header details are read only when the caller asks for them and the file exists.
				// Otherwise only the existence flag is returned.
				if (!areDetailsRequired || !exists)
				{
					return new HasAdjustedDatasetResult()
					{
						HasAdjustedDataset = exists,
						IsSucceeded = true
					};
				}
				// A non-null version tells the reader to expect a versioned file header.
				var details = DatasetFileHandler.ReadRecipeDatasetFileInfo(postProcessedFile, version != null);
				return new HasAdjustedDatasetResult()
				{
					HasAdjustedDataset = File.Exists(postProcessedFile),
					ModifiedOnUtc = details.ModifiedOnUtc,
					ModifiedBy = details.ModifiedBy,
					IsSucceeded = true
				};
			}
			catch (Exception ex)
			{
				return new HasAdjustedDatasetResult()
				{
					IsSucceeded = true,
					ErrorText = ex.Message // file handling errors are not critical for application
				};
			}
		}

		public static ReadDatasetResult ReadDataset(
			[NotNull] IRecipeTypeContext context,
			[NotNull] string folderName,
			[NotNull] string datasetName,
			int? version,
			bool readStoredAdjustedVersion
		)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (folderName == null) throw new ArgumentNullException(nameof(folderName));
			if (datasetName == null) throw new ArgumentNullException(nameof(datasetName));
			try
			{
				string filePath = RecipeFilePathUtilities.BuildDatasetFilePath(context.BasePath, context.RecipeType, folderName, datasetName, version, readStoredAdjustedVersion);
				// A missing file is reported as UnknownDataset, apart from read or parse errors,
				// which become Failed.
				if (!File.Exists(filePath))
				{
					return new ReadDatasetResult() { ResultType = RecipeReadDatasetResultType.UnknownDataset, ErrorText = "File " + filePath + " not found" };
				}
				// The upgrader lets the file handler bring older dataset formats up to the current
				// recipe type while reading.
				var datasetData = DatasetFileHandler.ReadDatasetFile(filePath, context.DatasetUpgrader);
				// Item1 is the validity flag and Item2 the error text. Invalid parameters return
				// Failed with no dataset, even though the file was read.
				var validity = context.AreParametersValid(datasetData.Parameters);
				if (!validity.Item1)
				{
					return new ReadDatasetResult() { Dataset = null, ErrorText = validity.Item2, ResultType = RecipeReadDatasetResultType.Failed };
				}
				return new ReadDatasetResult() { Dataset = datasetData, ResultType = RecipeReadDatasetResultType.Succeeded };
			}
			catch (Exception ex)
			{
				return new ReadDatasetResult() { ResultType = RecipeReadDatasetResultType.Failed, ErrorText = ex.Message };
			}
		}

		/// <summary>
		/// Both paths are resolved to full form, so ".." segments cannot escape. The base gets
		/// exactly one trailing separator, so "C:\r\Type" does not accept "C:\r\TypeX\a" as inside.
		/// Comparison ignores case, and a path equal to the base itself is not inside.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		private static int[] GetAllDatasetVersions(
			[NotNull] string datasetDirectory,
			string datasetName
		)
		{
			if (datasetDirectory == null) throw new ArgumentNullException(nameof(datasetDirectory));

			var versions = new List<int>();
			if (!Directory.Exists(datasetDirectory))
			{
				return versions.ToArray();
			}
			// The pattern limits files to names that start with the dataset name and a dot. A
			// three-letter extension in a search pattern can also match longer extensions such as
			// ".rcpa", so the Where keeps only exact ".rcp" files.
			string[] filesInDir = Directory
									.GetFiles(datasetDirectory, datasetName + ".*.rcp")
									.Where(file => Path.GetExtension(file).Equals(".rcp", StringComparison.OrdinalIgnoreCase))
									.ToArray();

			foreach (string dataFile in filesInDir)
			{
				try
				{
					int version;
					string name;
					// Names that do not parse as a name plus version, or that make the parser
					// throw, are skipped, so stray files cannot break the version count.
					if (RecipeFilePathUtilities.ParseVersionedRecipeName(Path.GetFileNameWithoutExtension(dataFile), out name, out version))
					{
						versions.Add(version);
					}
				}
				catch (Exception)
				{
					// ignore
				}
			}
			return versions.ToArray();
		}
	}
}
