/*
 * Builds the display text for recipe datasets and checks dataset and folder names. The full
 * display path is put together in a fixed order: an optional folder prefix, the dataset name, an
 * optional version segment, an optional adjusted marker and an optional description. The smaller
 * helpers each produce one of these pieces, so they stay consistent with the full path. Both name
 * checks apply the same file-name rules.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public static class RecipeDatasetPathUtilities
    {
        #region Constants

        /// <summary>
        /// Appended straight after a name or version, with no separator, to mark a dataset as
        /// adjusted.
        /// </summary>
        public const string AdjustedIndicator = "*";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Returns null when there is no dataset name, whatever the other arguments are. Example:
        /// both flags true, folder Line1, name Recipe, version 3, adjusted true and description
        /// Test give Line1\Recipe\V3*  |  Test. With folder management off, the folder is dropped
        /// even when one is given.
        /// </summary>
        public static string? BuildDatasetDisplayPath(bool isFolderManagementEnabled, bool isDatasetDescriptionEnabled, string? folderName,
            string? datasetName, string? description, int? version, bool? isAdjusted = null)
        {
            if (string.IsNullOrEmpty(datasetName))
            {
                return null;
            }

            var displayName = string.Empty;

            if ((!string.IsNullOrEmpty(folderName)) & isFolderManagementEnabled)
            {
                displayName = displayName + folderName + "\\";
            }

            displayName = displayName + BuildDatasetNameWithVersion(datasetName, version);

            // A null isAdjusted is treated like false.
            if ((isAdjusted != null) && isAdjusted.Value)
            {
                displayName += AdjustedIndicator;
            }

            if ((!string.IsNullOrEmpty(description)) & isDatasetDescriptionEnabled)
            {
                displayName = displayName + "  |  " + description;
            }

            return displayName;
        }

        /// <summary>
        /// A version is joined to the name with a backslash, so name Recipe and version 3 give
        /// Recipe\V3. Without a version the name is returned unchanged, including null.
        /// </summary>
        public static string? BuildDatasetNameWithVersion(string? datasetName, int? version)
        {
            if (version != null)
            {
                var versionDisplayName = BuildVersionName(version.Value);

                return datasetName + "\\" + versionDisplayName;
            }

            return datasetName;
        }

        public static string? BuildDatasetNameWithVersionForDisplay(string? datasetName, int? version, bool hasAdjustedDataset)
        {
            var displayAdjustedIndicator = hasAdjustedDataset ? AdjustedIndicator : string.Empty;

            return BuildDatasetNameWithVersion(datasetName, version) + displayAdjustedIndicator;
        }

        /// <summary>
        /// Uses the invariant culture so the text does not depend on the server culture; 12 gives
        /// V12.
        /// </summary>
        public static string BuildVersionName(int version)
        {
            return "V" + version.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetVersionNameForDisplay(int version, bool hasAdjustedDataset)
        {
            var displayAdjustedIndicator = hasAdjustedDataset ? AdjustedIndicator : string.Empty;

            return BuildVersionName(version) + displayAdjustedIndicator;
        }

        public static string GetDatasetNameForDisplay(string datasetName, bool hasAdjustedDataset)
        {
            var displayAdjustedIndicator = hasAdjustedDataset ? AdjustedIndicator : string.Empty;

            return datasetName + displayAdjustedIndicator;
        }

        public static bool IsDatasetNameOkay(string datasetName, int maxLength)
        {
            return IsValidFilename(datasetName, maxLength);
        }

        public static bool IsFolderNameOkay(string datasetName, int maxLength)
        {
            return IsValidFilename(datasetName, maxLength);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Rejects null, empty or whitespace-only names, names with any invalid file name
        /// character, and names longer than maxLength. A name of exactly maxLength characters
        /// passes.
        /// </summary>
        private static bool IsValidFilename(string filename, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            if (filename.Any(ch => m_InvalidChars.Contains(ch)))
            {
                return false;
            }

            if ((filename.Length > maxLength) || (filename.Length == 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Taken from the platform the server runs on, so the rejected characters can differ
        /// between operating systems.
        /// </summary>
        private static readonly char[] m_InvalidChars = Path.GetInvalidFileNameChars();

        #endregion Private Methods
    }
}
