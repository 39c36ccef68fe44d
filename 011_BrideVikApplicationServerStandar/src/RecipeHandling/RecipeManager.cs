/*
 * Serves recipe requests by routing each call to a per-recipe-type manager chosen by recipe type
 * name, running the work on the thread pool and turning any failure into a default result. The
 * constructor builds one context and one manager per configured type and registers each type's
 * online point access for ticks. It then installs predefined data and only afterwards starts a
 * one-second timer. The timer callback ticks every registered receiver; Dispose marks the object
 * disposed and stops the timer before disposing the contexts. The dictionary and lists are filled
 * only in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;



namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public sealed class RecipeManager : IRecipeManager, IDisposable
    {
        /// <summary>
        /// Keyed by RecipeTypeData.Name. Dictionary.Add throws on a duplicate name, which aborts
        /// construction.
        /// </summary>
        private readonly Dictionary<string, RecipeTypeManager> m_RecipeTypeManagers;
        private readonly List<RecipeTypeContext> m_RecipeTypeContexts;
        private readonly List<ITickReceiver> m_TickReceivers;
        private readonly Timer m_Timer;
        /// <summary>
        /// Used as the milliseconds of the timer period, so 1000 gives one tick per second.
        /// </summary>
        private const int m_TickIntervalInSeconds = 1000;
        public const string RecipesBaseFolderName = "Recipes";
        public const string DatasetsFolderName = "Datasets";
        public const string RecipeConfigurationsFileName = "RecipeConfigurations.xml";

        /// <summary>
        /// Volatile because Dispose sets it on one thread while timer callbacks read it on pool
        /// threads.
        /// </summary>
        private volatile bool m_IsDisposed;
        /// <summary>
        /// Makes a callback return at once while a previous one is still ticking, so a slow tick is
        /// skipped over rather than overlapped.
        /// </summary>
        private bool m_IsWithinCallback;

        public RecipeManager([NotNull] RecipeTypesData recipeTypesData, [NotNull] IRecipeManagerContext recipeManagerContext)
        {
            if (recipeTypesData == null)
                throw new ArgumentNullException("recipeTypesData");
            if (recipeManagerContext == null)
                throw new ArgumentNullException("recipeManagerContext");

            m_RecipeTypeManagers = new Dictionary<string, RecipeTypeManager>();
            m_RecipeTypeContexts = new List<RecipeTypeContext>();
            m_TickReceivers = new List<ITickReceiver>();

            if ((recipeTypesData.RecipeTypes != null))
            {
                foreach (RecipeTypeData recipeTypeData in recipeTypesData.RecipeTypes)
                {
                    var recipeTypeContext = CreateRecipeTypeContext(recipeTypeData, recipeManagerContext.SimpeDataPointValueAccess, recipeManagerContext);
                    m_RecipeTypeContexts.Add(recipeTypeContext);
                    // The cast relies on CreateRecipeTypeContext having built the online access as
                    // a RecipeOnlinePointAccess, which is also the object that receives the timer
                    // ticks.
                    m_TickReceivers.Add((RecipeOnlinePointAccess)recipeTypeContext.OnlineAccess);

                    var recipeTypeManager = new RecipeTypeManager(recipeTypeContext);
                    m_RecipeTypeManagers.Add(recipeTypeData.Name, recipeTypeManager);
                }
            }

            // Runs synchronously after all contexts exist and before the timer starts, so the
            // first tick comes after predefined data is installed.
            PredefinedRecipeDataInstaller.EnsurePredefinedDataInstalled(recipeTypesData, recipeManagerContext);

            // A zero due time fires the first callback right away.
            m_Timer = new Timer(DataPointConditionTimerCallback, null, new TimeSpan(0), new TimeSpan(0, 0, 0, 0, m_TickIntervalInSeconds));
        }

        public void Dispose()
        {
            // Set before the timer is disposed, so a callback that is already queued returns
            // without ticking.
            m_IsDisposed = true;

            m_Timer.Dispose();

            foreach (RecipeTypeContext recipeTypeContext in m_RecipeTypeContexts)
                recipeTypeContext.Dispose();
        }

        public IEnumerable<Tuple<string, DateTime>> GetActiveDatasetModifiedOnUtcs()
        {
            // The first ToArray fixes the set of active dataset managers and the second
            // materializes the tuples, so the caller gets a snapshot instead of a lazy query over
            // live managers.
            return m_RecipeTypeManagers.Values.Select(a => a.ActiveDatasetManager).ToArray().Select(a => new Tuple<string, DateTime>(a.RecipeType, a.LastModifiedOnUtc)).ToArray();
        }

        public IEnumerable<Tuple<string, DateTime>> GetStorageModifiedOnUtcs()
        {
            return m_RecipeTypeManagers.Select(a => new Tuple<string, DateTime>(a.Key, a.Value.StorageModifiedOnUtc)).ToArray();
        }

        public IEnumerable<Tuple<string, ActiveDatasetState>> GetActiveDatasetStates()
        {
            return m_RecipeTypeManagers.Values.Select(a => a.ActiveDatasetManager).ToArray().Select(a => new Tuple<string, ActiveDatasetState>(a.RecipeType, a.State)).ToArray();
        }

        public Task<GetAllFoldersResult> GetAllFoldersAsync(string recipeType, CancellationToken? cancellationToken = null)
        {
            // Get runs inside the lambda, so an unknown recipe type throws on the pool thread. The
            // caller then gets the default result from ExecuteAsync, not a KeyNotFoundException;
            // the same holds for every wrapper below.
            return ExecuteAsync(() => Get(recipeType).GetAllFolders(), cancellationToken);
        }

        public Task<RecipeCreateResult> CreateFolderAsync(string recipeType, string folderName, string storageType, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).CreateFolder(folderName, storageType), cancellationToken);
        }

        public Task<RecipeEditResult> EditFolderAsync(string recipeType, string folderName, string newStorageType, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).EditFolder(folderName, newStorageType), cancellationToken);
        }

        public Task<RecipeRemoveResult> RemoveFolderAsync(string recipeType, string folderName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).RemoveFolder(folderName), cancellationToken);
        }

        public Task<GetAllDatasetNamesResult> GetAllDatasetNamesAsync(string recipeType, string folderName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).GetAllDatasetNames(folderName), cancellationToken);
        }

        public Task<RecipeDatasetInfosResult> GetAllDatasetVersionInfosAsync(string recipeType, string folderName, string datasetName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).GetAllDatasetVersionInfos(folderName, datasetName), cancellationToken);
        }

        public Task<RecipeDatasetInfosResult> GetAllLatestDatasetVersionInfosAsync(string recipeType, string folderName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).GetAllLatestDatasetVersionInfos(folderName), cancellationToken);
        }

        public Task<RecipeDatasetInfosResult> GetAllDatasetInfosAsync(string recipeType, string folderName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).GetAllDatasetInfos(folderName), cancellationToken);
        }

        public Task<RecipeCreateResult> CreateOrSaveDatasetAsync(string recipeType, string folderName, string datasetName, int? version, bool shouldOverride, string newComment, string newDescription, RecipeDatasetParametersData newParameters, string executedBy, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).CreateOrSaveDataset(folderName, datasetName, version, shouldOverride, newComment, newDescription, newParameters, executedBy), cancellationToken);
        }

        public Task<RecipeRemoveResult> RemoveDatasetAsync(string recipeType, string folderName, string datasetName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).RemoveDataset(folderName, datasetName), cancellationToken);
        }

        public Task<GetNextDatasetVersionResult> GetNextDatasetVersionAsync(string recipeType, string folderName, string datasetName, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).GetNextDatasetVersion(folderName, datasetName), cancellationToken);
        }

        public Task<ReadDatasetResult> ReadDatasetAsync(string recipeType, string folderName, string datasetName, int? version, bool readStoredAdjustedDataset, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).ReadDataset(folderName, datasetName, version, readStoredAdjustedDataset), cancellationToken);
        }

        public Task<HasAdjustedDatasetResult> HasAdjustedDatasetAsync(string recipeType, string folderName, string datasetName, int? version, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).HasAdjustedDataset(folderName, datasetName, version), cancellationToken);
        }

        public Task<ReadActiveDatasetResult> ReadActiveDatasetAsync(string recipeType, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).ReadActiveDataset(), cancellationToken);
        }

        public async Task<ActivateDatasetResult> ActivateDatasetAsync(string recipeType, string folderName, string datasetName, string description, string comment, int? version, DatasetActivationMode loadMode, string executedBy, RecipeDatasetParametersData adjustedParameters, CancellationToken? cancellationToken = null)
        {
            // Awaits ExecuteAsync instead of returning its task; a failure still comes back as a
            // default ActivateDatasetResult.
            var result = await ExecuteAsync(() => Get(recipeType).ActivateDataset(folderName, datasetName, description, comment, version, loadMode, executedBy, adjustedParameters), cancellationToken);
            return result;
        }

        public Task<ReadDatasetParametersFromDataPointsResult> ReadDatasetParametersFromDataPointsAsync(string recipeType, CancellationToken? cancellationToken = null)
        {
            return ExecuteAsync(() => Get(recipeType).ReadDatasetParametersFromDataPoints(), cancellationToken);
        }

        private RecipeTypeContext CreateRecipeTypeContext(RecipeTypeData recipeTypeData, DataPoints.ISimpleDataPointValueAccess simpeDataPointValueAccess, IRecipeManagerContext recipeManagerContext)
        {
            var onlineAccess = new RecipeOnlinePointAccess(simpeDataPointValueAccess, recipeTypeData, recipeManagerContext.DiagnosisAccess);
            var datasetUpgrader = new RecipeDatasetUpgrader(recipeTypeData);
            return new RecipeTypeContext(recipeTypeData, onlineAccess, datasetUpgrader, recipeManagerContext);
        }

        private RecipeTypeManager Get(string recipeTypeName)
        {
            // The indexer throws KeyNotFoundException for an unknown name; every caller here
            // invokes it inside an ExecuteAsync lambda.
            return m_RecipeTypeManagers[recipeTypeName];
        }

        private async Task<TResult> ExecuteAsync<TResult>(Func<TResult> function, CancellationToken? cancellationToken) where TResult : new()
        {
            CancellationTokenSource timeoutTokenSource = null;
            // With no caller token, a source created here cancels after 30000 ms, so a call with
            // cancellationToken null gets a token that is cancelled 30 seconds later. Task.Run
            // checks the token only before the function starts, so it does not stop a function
            // that is already running.
            var token = cancellationToken.HasValue ? cancellationToken.Value : (timeoutTokenSource = new CancellationTokenSource(30000)).Token;

            // This default instance is what callers receive when the work fails, which is why
            // TResult needs a parameterless constructor.
            var result = new TResult();

            try
            {
                // Any exception, including the TaskCanceledException from a token cancelled before
                // the start, is caught below and traced. The fresh TResult is returned, so callers
                // never see the exception and must judge the result itself.
                result = await Task.Run(() => function(), token);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                return result;
            }

            if (timeoutTokenSource != null)
                timeoutTokenSource.Dispose();

            return result;
        }

        private void DataPointConditionTimerCallback(object state)
        {
            if (m_IsDisposed)
                return;

            if (m_IsWithinCallback)
                return;
            m_IsWithinCallback = true;

            try
            {
                // Receivers are ticked in the order the recipe types were configured. An exception
                // stops the remaining receivers until the next tick.
                foreach (var tickReceiver in m_TickReceivers)
                    tickReceiver.Tick();
            }
            catch (Exception exception)
            {
                // Only traced, because an unhandled exception on a timer thread would end the
                // process.
                AppTracer.WriteLine(exception);
            }
            finally
            {
                // Cleared in finally, so a failed tick does not block all later ticks.
                m_IsWithinCallback = false;
            }
        }
    }
}
