/*
 * Caches, for one recipe type directory, the list of storage folders with their configured storage
 * type and one FolderRecipeDatasetInfoProvider per folder name, and invalidates both from file
 * system and settings notifications. A FolderWatcher on base/type with subdirectories marks dirty
 * every folder provider whose directory contains the changed path. It clears the folder list when
 * an entry is created, deleted or renamed directly in the watched directory; settings changes
 * clear the folder list too. Each notification also stamps a modification time that
 * GetModifiedOnUtc returns. One lock guards the caches and a second the timestamp; the second is
 * taken alone or nested inside the first, never the other way round.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    internal sealed class RecipeInfoProvider : IDisposable
    {
        #region Constructor

        public RecipeInfoProvider([NotNull] string basePath, [NotNull] string recipeTypeName, [NotNull] RecipeTypeSettingsAccess recipeTypeSettingsAccess, [NotNull] IDiagnosisAccess diagnosisAccess)
        {
            if (diagnosisAccess == null)
            {
                throw new ArgumentNullException(nameof(diagnosisAccess));
            }
            if (diagnosisAccess == null)
            {
                throw new ArgumentNullException(nameof(diagnosisAccess));
            }

            m_BasePath = basePath ?? throw new ArgumentNullException(nameof(basePath));
            m_RecipeTypeName = recipeTypeName ?? throw new ArgumentNullException(nameof(recipeTypeName));
            m_RecipeTypeSettingsAccess = recipeTypeSettingsAccess ?? throw new ArgumentNullException(nameof(recipeTypeSettingsAccess));
            m_DiagnosisAccess = diagnosisAccess;

            m_FolderRecipeDatasetInfoProviders = new Dictionary<string, FolderRecipeDatasetInfoProvider>();
            // Starts at construction time, so GetModifiedOnUtc has a real value before any
            // notification arrives.
            m_StorageModifiedOnUtc = DateTime.UtcNow;

            // A watcher failure is traced and reported but not rethrown; m_FolderWatcher then
            // stays null and the caches are invalidated only by settings changes.
            try
            {
                m_FolderWatcher = new FolderWatcher(Path.Combine(m_BasePath, m_RecipeTypeName), true);
                m_FolderWatcher.Changed += M_FolderWatcher_Changed;
                m_FolderWatcher.Error += FolderWatcher_Error;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
            }

            // Subscribed even when the watcher could not be created; Dispose detaches it again.
            m_RecipeTypeSettingsAccess.SettingsChanged += M_RecipeTypeSettingsAccess_SettingsChanged;
        }

        #endregion




        #region Public Methods

        public void Dispose()
        {
            m_RecipeTypeSettingsAccess.SettingsChanged -= M_RecipeTypeSettingsAccess_SettingsChanged;

            if (m_FolderWatcher != null)
            {
                m_FolderWatcher.Changed -= M_FolderWatcher_Changed;
                m_FolderWatcher.Error -= FolderWatcher_Error;

                m_FolderWatcher.Dispose();
            }
        }



        /// <summary>
        /// Returns the last storage modified on utc
        /// </summary>
        public DateTime GetModifiedOnUtc()
        {
            lock (m_StorageModifiedOnUtcLock)
            {
                return m_StorageModifiedOnUtc;
            }
        }



        /// <summary>
        /// Builds the folder list on first call and returns the same object until a notification
        /// clears it; a failed result is cached the same way.
        /// </summary>
        public GetAllFoldersResult GetFolders()
        {
            lock (m_CachesLock)
            {
                if (m_Folders == null)
                {
                    m_Folders = CreateAllFoldersResult();
                }
                return m_Folders;
            }
        }



        /// <summary>
        /// One provider per folder name, kept for the lifetime of this object; only providers
        /// created here are invalidated by the watcher handler.
        /// </summary>
        public FolderRecipeDatasetInfoProvider GetFolderProvider(string folderName)
        {
            lock (m_CachesLock)
            {
                if (!m_FolderRecipeDatasetInfoProviders.TryGetValue(folderName, out var provider))
                {
                    provider = new FolderRecipeDatasetInfoProvider(m_BasePath, m_RecipeTypeName, folderName, m_DiagnosisAccess);
                    m_FolderRecipeDatasetInfoProviders.Add(folderName, provider);
                }
                return provider;
            }
        }

        #endregion




        #region Private Methods

        private void SetStorageModifiedOn()
        {
            lock (m_StorageModifiedOnUtcLock)
            {
                m_StorageModifiedOnUtc = DateTime.UtcNow;
            }
        }



        /// <summary>
        /// Lists the immediate subdirectories of the storage folders directory; a missing directory
        /// gives a successful, empty list.
        /// </summary>
        private GetAllFoldersResult CreateAllFoldersResult()
        {
            try
            {
                string folder = RecipeFilePathUtilities.BuildStorageFoldersDirectory(m_BasePath, m_RecipeTypeName);
                var directoryNames = new string[0];
                if (Directory.Exists(folder))
                {
                    directoryNames = Directory.GetDirectories(folder);
                }

                // Path.GetFileName of a directory path gives its last segment, for example
                // ".../Line1" gives "Line1".
                var allFolderNames = directoryNames.Select(a => Path.GetFileName(a))
                    .ToArray()
                    .Select(a => new RecipeFolderInfo
                    {
                        FolderName = a,
                        StorageType = GetStorageTypeOrNull(m_RecipeTypeSettingsAccess, a),
                    }).ToArray();

                return new GetAllFoldersResult()
                {
                    ErrorText = null,
                    FolderInfos = allFolderNames.ToArray(),
                    IsSucceeded = true
                };
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                return new GetAllFoldersResult()
                {
                    ErrorText = ex.Message,
                    IsSucceeded = false,
                };
            }
        }

        /// <summary>
        /// Reads the folder setting "StorageType" with null as default, so folders without that
        /// setting report a null storage type.
        /// </summary>
        private static string GetStorageTypeOrNull(RecipeTypeSettingsAccess recipeTypeSettingsAccess, string folderName)
        {
            var settingValue = recipeTypeSettingsAccess.GetRcipeTypeFolderValueOrDefault(folderName, "StorageType", null);
            return settingValue;
        }

        /// <summary>
        /// Compares normalized full paths with trailing separators trimmed, ignoring case; for
        /// example folder "C:\R\T\F\" and file "C:\R\T\F\a.rcp" give true.
        /// </summary>
        private static bool IsFileWithinFolder(string folderPath, string filePath)
        {
            var folderFullPath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fileFullPath = Path.GetFullPath(filePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return fileFullPath.StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Equal after full-path normalization and trimming, ignoring case, so "C:\R\T\" and
        /// "C:\r\t" match.
        /// </summary>
        private static bool IsSameDirectory(string directoryPath1, string directoryPath2)
        {
            var folder1FullPath = Path.GetFullPath(directoryPath1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var folder2FullPath = Path.GetFullPath(directoryPath2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return folder1FullPath.Equals(folder2FullPath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion




        #region EventHandler

        /// <summary>
        /// Runs on a watcher thread; taking the cache lock keeps it from racing the getters and
        /// from changing the dictionary while it is enumerated.
        /// </summary>
        private void M_FolderWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            var changedPath = e.FullPath;

            lock (m_CachesLock)
            {
                // The timestamp moves on every event, even when no cache is affected.
                SetStorageModifiedOn();

                try
                {
                    foreach (var providerEntry in m_FolderRecipeDatasetInfoProviders)
                    {
                        string providerDir = providerEntry.Value.FolderDirectory;
                        // Any change at or below a provider's folder, including inside dataset
                        // subdirectories, marks that provider dirty.
                        if (IsFileWithinFolder(providerDir, changedPath) || IsSameDirectory(providerDir, changedPath))
                        {
                            providerEntry.Value.SetDirty();
                        }
                    }

                    // the folder watcher is set to include subfolders so the event arguments will include the entire subpath.
                    // we only need to invalidate our caches if the changed file/folder is in in the root of the watcher.
                    if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Deleted || e.ChangeType == WatcherChangeTypes.Renamed)
                    {
                        // For example with watched "C:\R\T", an event for "C:\R\T\New" has parent
                        // "C:\R\T" and clears the list, while "C:\R\T\A\B" does not.
                        if (IsSameDirectory(m_FolderWatcher.WatchingDirectory, Path.GetDirectoryName(e.FullPath)))
                        {
                            m_Folders = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from path handling are reported here rather than thrown back into the
                    // watcher's thread.
                    AppTracer.WriteLine(ex);
                    RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                }
            }
        }

        /// <summary>
        /// Settings can change the StorageType values shown in the folder list, so the list is
        /// dropped and rebuilt on next request.
        /// </summary>
        private void M_RecipeTypeSettingsAccess_SettingsChanged(object sender, EventArgs e)
        {
            lock (m_CachesLock)
            {
                SetStorageModifiedOn();

                m_Folders = null;
            }
        }

        private void FolderWatcher_Error(object sender, System.IO.ErrorEventArgs e)
        {
            var ex = e.GetException();

            // GetException can return null, so a fixed message is used in that case.
            RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex?.Message ?? "Folder Watcher Error");
        }

        #endregion






        #region Constants, Readonly, Variables

        private readonly string m_BasePath;
        private readonly string m_RecipeTypeName;
        private readonly RecipeTypeSettingsAccess m_RecipeTypeSettingsAccess;
        private readonly Dictionary<string, FolderRecipeDatasetInfoProvider> m_FolderRecipeDatasetInfoProviders;
        /// <summary>
        /// Null means the folder list must be rebuilt; read and written only under m_CachesLock.
        /// </summary>
        private GetAllFoldersResult m_Folders;
        private DateTime m_StorageModifiedOnUtc;
        /// <summary>
        /// Null when the watcher could not be created in the constructor.
        /// </summary>
        private readonly FolderWatcher m_FolderWatcher;
        private readonly IDiagnosisAccess m_DiagnosisAccess;

        // protects the access to all caches
        private readonly object m_CachesLock = new object();

        // protects the access to StorageModifiedOn
        private readonly object m_StorageModifiedOnUtcLock = new object();

        #endregion
    }
}
