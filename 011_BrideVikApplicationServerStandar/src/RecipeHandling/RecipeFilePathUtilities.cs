using System;
using System.Globalization;
using System.IO;
using System.Linq;

using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	internal static class RecipeFilePathUtilities
	{
		internal const string RecipeFileExtension = "rcp";
		internal const string AdjustedRecipeFileExtension = "rcpa";

		/// <summary>
		/// Build Directory for all recipe types
		/// </summary>
		public static string BuildStorageFoldersDirectory(string basePath, string recipeType)
		{
			return Path.Combine(basePath, recipeType);
		}

		/// <summary>
		/// Build Directory for one recipe
		/// </summary>
		public static string BuildStorageFolderDirectory(string basePath, string recipeType, string folderName)
		{
			return Path.Combine(basePath, recipeType, folderName);
		}

		/// <summary>
		/// Build Directory for versioned Datasets
		/// </summary>
		public static string BuildVersionedDatasetDirectory(string basePath, string recipeType, string folderName, string datasetName)
		{
			return Path.Combine(basePath, recipeType, folderName, datasetName);
		}

		/// <summary>
		/// Build full file path for Datraset
		/// </summary>
		public static string BuildDatasetFilePath([NotNull] string basePath, [NotNull] string recipeTypeName, [NotNull] string folderName, [NotNull] string datasetName, int? version, bool isAdjustedDataset)
		{
			if (version.HasValue)
			{
				// Versioned datasets sit in a subfolder named after the dataset, for example
				// base/type/folder/name/name.3.rcp.
				return Path.Combine(basePath, recipeTypeName, folderName, datasetName, BuildDatasetFileName(datasetName, version, isAdjustedDataset));
			}
			else
			{
				// backwards compatibility -> unversioned recipes
				return Path.Combine(basePath, recipeTypeName, folderName, BuildDatasetFileName(datasetName, null, isAdjustedDataset));
			}
		}

		public static string BuildLastestDatasetFilePath(string directory, string datasetName, int version)
		{
			return Path.Combine(directory, BuildDatasetFileName(datasetName, version));
		}

		public static string BuildDatasetFileName([NotNull] string datasetName, int? version, bool isAdjustedDataset = false)
		{
			string postfix = isAdjustedDataset ? AdjustedRecipeFileExtension : RecipeFileExtension;

			string result;
			// Invariant culture keeps the version digits stable whatever the machine's culture.
			if (version.HasValue)
				result = $"{datasetName}.{version.Value.ToString(CultureInfo.InvariantCulture)}.{postfix}";
			else
				result = $"{datasetName}.{postfix}";

			return result;
		}

		/// <summary>
		/// Parses a file or folder-name with name and version into name and version
		/// </summary>
		/// <param name="versionedName">Combined name</param>
		/// <param name="name">Name</param>
		/// <param name="version">Version</param>
		/// <returns>true if name has valid version, otherwise false</returns>
		public static bool ParseVersionedRecipeName(string versionedName, out string name, out int version)
		{
			name = null;
			version = 0;

			if (string.IsNullOrEmpty(versionedName))
				return false;


			// Scans backwards from the end over trailing digits until it reaches a dot; a dot with
			// no digits after it fails at once.
			int i = versionedName.Length - 1;
			bool digitFound = false;

			for (; i >= 0; i--)
			{
				char c = versionedName[i];
				if (char.IsDigit(c))
				{
					digitFound = true;
					continue;
				}
				else if (c == '.')
				{
					if (digitFound)
						break;
					else
						return false;
				}

				// invaldi character, stop
				i = -1;
				// Any other character ends the scan with no match, so names like "abc" or "a.1x"
				// return false.
				digitFound = false;
			}

			// A dot at index 0 is rejected, so ".5" has no name and is not parsed.
			if (digitFound && i > 0)
			{
				// The name is everything before the last dot, so "mix.v2.7" gives name "mix.v2"
				// and version 7.
				name = versionedName.Substring(0, i);

				version = 0;
				try
				{
					// Extension-bearing names such as "name.3.rcp" fail, because the scan stops at
					// "p" before reaching any dot.
					string nrPart = versionedName.Substring(i + 1, versionedName.Length - (i+1));
					// TryParse does not check if complete string is digits...
					if (!nrPart.All(a => char.IsDigit(a)))
						return false;

					// Digits that overflow int, such as "x.99999999999", make TryParse fail and
					// the method return false.
					if (!int.TryParse(nrPart, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out version))
						return false;
				}
				catch (Exception ex)
				{
					AppTracer.WriteLine(ex);
					return false;
				}

				return true;
			}

			return false;
		}


	}
}
