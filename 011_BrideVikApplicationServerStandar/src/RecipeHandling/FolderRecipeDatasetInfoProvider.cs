/*
 * Serves cached listings of the recipe datasets in one folder under base path, recipe type and
 * folder name, scanning the file system only on first request and keeping each result until
 * SetDirty drops it. The flat listing comes from the rcp and rcpa files directly in the folder.
 * The versioned listing treats each subdirectory as one dataset, picks its highest numbered rcp
 * file and flags whether an rcpa file sits beside it. Name listings are projected from one of
 * these two scans. All caches and the per-dataset provider dictionary share one lock, and a failed
 * scan is cached as a failed result just as a success would be.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    internal sealed class FolderRecipeDatasetInfoProvider
    {
        #region Constructor

        /// <summary>
        /// Only diagnosisAccess is null-checked here; a null path part makes Path.Combine below
        /// throw ArgumentNullException instead.
        /// </summary>
        public FolderRecipeDatasetInfoProvider(string basePath, string recipeTypeName, string folderName, [NotNull] IDiagnosisAccess diagnosisAccess)
        {
            m_BasePath = basePath;
            m_RecipeTypeName = recipeTypeName;
            m_FolderName = folderName;
            m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));
            // Uses the default comparer, so dataset names differing only in case get separate
            // providers.
            m_DatasetRecipeDatasetInfoProviders = new Dictionary<string, DatasetRecipeDatasetInfoProvider>();

            // Computed once; RecipeInfoProvider compares change notification paths against this
            // value to decide which folder provider to mark dirty.
            FolderDirectory = Path.Combine(m_BasePath, m_RecipeTypeName, m_FolderName);
        }

        #endregion




        #region Public Methods

        /// <summary>
        /// Drops all three cached results and every per-dataset provider, so the next getter call
        /// rescans disk and GetDatasetProvider creates new instances; callers that already hold an
        /// old provider keep using it.
        /// </summary>
        public void SetDirty()
        {
            lock (m_CachesLock)
            {
                m_DatasetInfos = null;
                m_DatasetNames = null;
                m_LatestDatasetVersionInfos = null;

                m_DatasetRecipeDatasetInfoProviders.Clear();
            }
        }



        /// <summary>
        /// Builds the flat listing on first call and returns the same object until SetDirty; a
        /// cached failure is returned again in the same way.
        /// </summary>
        public RecipeDatasetInfosResult GetDatasetInfos()
        {
            lock (m_CachesLock)
            {
                // Null means either never built or discarded by SetDirty.
                if (m_DatasetInfos == null)
                {
                    m_DatasetInfos = CreateDatasetInfos();
                }
                return m_DatasetInfos;
            }
        }



        /// <summary>
        /// Cached separately from the flat listing, so the versioned and flat scans can be stale at
        /// different times only until the next SetDirty clears both.
        /// </summary>
        public RecipeDatasetInfosResult GetLatestDatasetVersionInfos()
        {
            lock (m_CachesLock)
            {
                if (m_LatestDatasetVersionInfos == null)
                {
                    m_LatestDatasetVersionInfos = CreateLatestDatasetVersionInfos();
                }

                return m_LatestDatasetVersionInfos;
            }
        }



        /// <summary>
        /// The flag is used only while the name cache is empty: the first call after construction
        /// or SetDirty decides whether names come from the flat or the versioned scan, and later
        /// calls get that same result whatever they pass.
        /// </summary>
        public GetAllDatasetNamesResult GetDatasetNames(bool isVersioned)
        {
            lock (m_CachesLock)
            {
                if (m_DatasetNames == null)
                {
                    if (isVersioned)
                    {
                        m_DatasetNames = CreateDatasetNamesVersioned();
                    }
                    else
                    {
                        // CreateDatasetNames calls GetDatasetInfos, which takes m_CachesLock
                        // again; C# lock is reentrant on the same thread, so this nesting does not
                        // deadlock.
                        m_DatasetNames = CreateDatasetNames();
                    }
                }
                return m_DatasetNames;
            }
        }



        /// <summary>
        /// Creates a provider per dataset name on demand and reuses it until SetDirty clears the
        /// dictionary; a null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public DatasetRecipeDatasetInfoProvider GetDatasetProvider(string datasetName)
        {
            lock (m_CachesLock)
            {
                if (!m_DatasetRecipeDatasetInfoProviders.TryGetValue(datasetName, out var provider))
                {
                    provider = new DatasetRecipeDatasetInfoProvider(m_BasePath, m_RecipeTypeName, m_FolderName, datasetName);
                    m_DatasetRecipeDatasetInfoProviders.Add(datasetName, provider);
                }
                return provider;
            }
        }

        #endregion




        #region Private Methods

        /// <summary>
        /// A folder that does not exist yields a successful, empty listing because both file arrays
        /// stay empty.
        /// </summary>
        private RecipeDatasetInfosResult CreateDatasetInfos()
        {
            try
            {
                string directory = Path.Combine(m_BasePath, m_RecipeTypeName, m_FolderName);

                string[] filesWithRcp = new string[0];
                string[] filesWithRcpa = new string[0];

                if (Directory.Exists(directory))
                {
                    filesWithRcp = SharedUtilities.GetFilesWithExactExtension(directory, "rcp");
                    filesWithRcpa = SharedUtilities.GetFilesWithExactExtension(directory, "rcpa");
                }

                var infos = DatasetInfoUtilities.GetValidRecipeDatasetInfos(filesWithRcp, filesWithRcpa, false);

                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = true,
                    DatasetInfos = infos
                };
            }
            catch (Exception ex)
            {
                // Any exception from the scan is traced, reported to diagnosis and turned into a
                // failed result rather than propagated.
                AppTracer.WriteLine(ex);
                RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = false,
                    ErrorText = ex.Message
                };
            }
        }

        /// <summary>
        /// On failure the error text is copied and Datasets is an empty list; on success each info
        /// is reduced to Name, Description and ModifiedOnUtc.
        /// </summary>
        private GetAllDatasetNamesResult CreateDatasetNames()
        {
            // Goes through the cached getter, so building names also fills m_DatasetInfos as a
            // side effect.
            RecipeDatasetInfosResult infos = GetDatasetInfos();
            if (!infos.IsSucceeded)
            {
                return new GetAllDatasetNamesResult()
                {
                    ErrorText = infos.ErrorText,
                    IsSucceeded = false,
                    Datasets = new List<DatasetNameInfo>()
                };
            }
            return new GetAllDatasetNamesResult()
            {
                IsSucceeded = true,
                Datasets = infos.DatasetInfos.Select(a => new DatasetNameInfo
                {
                    Name = a.Name,
                    Description = a.Description,
                    ModifiedOnUtc = a.ModifiedOnUtc
                }).ToArray()
            };
        }

        private GetAllDatasetNamesResult CreateDatasetNamesVersioned()
        {

            // Calls the uncached scan directly, so m_LatestDatasetVersionInfos is not filled by
            // this path and a later GetLatestDatasetVersionInfos scans again.
            RecipeDatasetInfosResult infos = GetLatestDatasetInfos();
            if (!infos.IsSucceeded)
            {
                return new GetAllDatasetNamesResult()
                {
                    ErrorText = infos.ErrorText,
                    IsSucceeded = false,
                    Datasets = new List<DatasetNameInfo>()
                };
            }
            return new GetAllDatasetNamesResult()
            {
                IsSucceeded = true,
                Datasets = infos.DatasetInfos.Select(a => new DatasetNameInfo
                {
                    Name = a.Name,
                    Description = a.Description,
                    ModifiedOnUtc = a.ModifiedOnUtc
                }).ToArray()
            };
        }

        /// <summary>
        /// Each immediate subdirectory of the folder is treated as one dataset holding all of its
        /// versions.
        /// </summary>
        private RecipeDatasetInfosResult GetLatestDatasetInfos()
        {
            try
            {
                string directory = Path.Combine(m_BasePath, m_RecipeTypeName, m_FolderName);

                // should be enough to check the directory names
                // this path also covers the adjusted version which is in the direct dataset folder
                var userDirectories = new string[0];
                if (Directory.Exists(directory))
                {
                    // Non-recursive: only the first level below the folder is listed.
                    userDirectories = Directory.GetDirectories(directory);
                }
                var datasets = GetLatestDatasetInfos(userDirectories);

                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = true,
                    DatasetInfos = datasets
                };
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = false,
                    ErrorText = ex.Message
                };
            }
        }

        /// <summary>
        /// Processes directories in parallel, so the returned array follows completion order, not
        /// directory order.
        /// </summary>
        private RecipeDatasetInfo[] GetLatestDatasetInfos(string[] datasetDirectories)
        {
            var infos = new List<RecipeDatasetInfo>();
            Parallel.ForEach(datasetDirectories, directory =>
            {
                try
                {
                    // build the name: last element of the directory containing all dataset versions
                    var datasetName = Path.GetFileName(directory);
                    var versions = GetAllDatasetVersions(directory, datasetName);
                    // A directory with no parsable version file is skipped without any error.
                    if (versions.Length == 0)
                    {
                        return;
                    }

                    // For example versions {1, 3, 2} give 3.
                    int latestVersion = versions.Max();

                    // now build the path of the lastest version
                    string lastestVersionDatasetFilePath = RecipeFilePathUtilities.BuildLastestDatasetFilePath(directory, datasetName, latestVersion);

                    // An exception while reading this file is caught below and only this dataset
                    // is left out.
                    RecipeDatasetInfo datasetInfo = DatasetInfoUtilities.GetDatasetInfo(DatasetFileHandler.ReadRecipeDatasetFileInfo(lastestVersionDatasetFilePath, true));

                    if (ExistsAdjustedVersion(lastestVersionDatasetFilePath))
                    {
                        datasetInfo.HasAdjustedDataset = true;
                    }

                    // List<T> is not thread-safe, so concurrent Add calls from the parallel body
                    // must be serialized.
                    lock (infos)
                    {
                        infos.Add(datasetInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Reported to diagnosis but not traced, and the remaining directories
                    // continue.
                    RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                }
            });

            return infos.ToArray();
        }

        /// <summary>
        /// Returns true when a file with the same path but extension "rcpa" instead of "rcp"
        /// exists; null, empty or non-rcp paths give false.
        /// </summary>
        private static bool ExistsAdjustedVersion(string originalFilePath)
        {
            if (string.IsNullOrEmpty(originalFilePath))
            {
                return false;
            }
            if (!originalFilePath.EndsWith("rcp", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            string extension = "rcp";
            var lengthExtension = extension.Length;

            // For example "Mixer.3.rcp" (length 11) keeps its first 8 characters "Mixer.3." and
            // becomes "Mixer.3.rcpa"; an upper-case "RCP" ending is replaced the same way.
            var adjustedFilePath = originalFilePath.Substring(0, originalFilePath.Length - lengthExtension) + "rcpa";
            return File.Exists(adjustedFilePath);
        }

        /// <summary>
        /// Collects the version numbers of "&lt;name&gt;.&lt;something&gt;.rcp" files in one
        /// dataset directory; an empty array means no version was found.
        /// </summary>
        private static int[] GetAllDatasetVersions([NotNull] string datasetDirectory, string datasetName)
        {
            if (datasetDirectory == null)
            {
                throw new ArgumentNullException(nameof(datasetDirectory));
            }

            // The search pattern with a three-letter extension can also match longer extensions
            // such as rcpa, so the Where keeps only files whose extension is exactly ".rcp".
            var allFilesInDir = Directory.GetFiles(datasetDirectory, $"{datasetName}.*.rcp").Where(file =>
                                  Path.GetExtension(file).Equals(".rcp", StringComparison.OrdinalIgnoreCase)).ToArray();

            var allVersions = new List<int>();
            foreach (var file in allFilesInDir)
            {
                try
                {
                    // Parses the file name without extension; only the version output is used, and
                    // files that fail to parse or throw are skipped.
                    if (RecipeFilePathUtilities.ParseVersionedRecipeName(Path.GetFileNameWithoutExtension(file), out var name, out var version))
                    {
                        allVersions.Add(version);
                    }
                }
                catch (Exception) { }
            }

            return allVersions.ToArray();
        }

        /// <summary>
        /// Same directory scan as GetLatestDatasetInfos, wrapped in its own error handling; its
        /// result is what GetLatestDatasetVersionInfos caches.
        /// </summary>
        private RecipeDatasetInfosResult CreateLatestDatasetVersionInfos()
        {
            try
            {
                string directory = Path.Combine(m_BasePath, m_RecipeTypeName, m_FolderName);

                var userDirectories = new string[0];
                if (Directory.Exists(directory))
                {
                    userDirectories = Directory.GetDirectories(directory);
                }

                var datasets = GetLatestDatasetInfos(userDirectories);

                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = true,
                    DatasetInfos = datasets
                };
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                RecipeHandlingHelper.SetError(m_DiagnosisAccess, ex.Message);
                return new RecipeDatasetInfosResult
                {
                    IsSucceeded = false,
                    ErrorText = ex.Message
                };
            }
        }

        #endregion




        #region Constants, Readonly, Variables

        private readonly string m_BasePath;
        private readonly string m_RecipeTypeName;
        private readonly string m_FolderName;
        /// <summary>
        /// The three result caches: null means rebuild on next request, and all are read and
        /// written only under m_CachesLock.
        /// </summary>
        private RecipeDatasetInfosResult m_DatasetInfos;
        private GetAllDatasetNamesResult m_DatasetNames;
        private RecipeDatasetInfosResult m_LatestDatasetVersionInfos;
        /// <summary>
        /// Keyed by dataset name; cleared by SetDirty.
        /// </summary>
        private readonly Dictionary<string, DatasetRecipeDatasetInfoProvider> m_DatasetRecipeDatasetInfoProviders;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        /// <summary>
        /// Guards every cache field and the provider dictionary.
        /// </summary>
        private readonly object m_CachesLock = new object();

        #endregion




        #region Properties

        /// <summary>
        /// Full path base/type/folder fixed at construction.
        /// </summary>
        public string FolderDirectory { get; }

        #endregion
    }
}
