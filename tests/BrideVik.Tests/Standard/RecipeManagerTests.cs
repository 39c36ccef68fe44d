/*
 * Exercises the recipe manager end to end against local data points in a fresh temporary
 * directory. Two recipe types are configured: Bread has a fixed one-step Oven group and folder
 * management, and Cake's Layers group takes its step count from a data point. The single test then
 * runs folder creation, dataset save, read, activation into data points, removal, a failing
 * activation, a folder renamed on disk, and reading parameters back from data points. The steps
 * must run in that order because each one relies on state the earlier ones leave behind, such as
 * the Rye folder or the active dataset.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using BrideVik.ApplicationServer.Standard.RecipeHandling;
using Xunit;

namespace BrideVik.Tests.Standard
{
    public class RecipeManagerTests
    {
        /// <summary>
        /// Builds dataset parameters with one Oven group, one step at index 0 and a single
        /// Temperature parameter holding the given text, which matches the Bread type's layout so
        /// that activation writes it to Local.Temperature.
        /// </summary>
        private static RecipeDatasetParametersData Temperature(string value) => new RecipeDatasetParametersData
        {
            ParameterGroups = new[] { new RecipeDatasetGroupData { GroupName = "Oven", Steps = new[] { new RecipeDatasetStepData { StepIndex = 0, Parameters = new[] { new RecipeDatasetParameterData { Name = "Temperature", Value = value } } } } } },
        };

        // The folder listing is dropped by the recipe folder's file watcher, which reports after the write.
        private static async Task<int> DatasetCountAsync(RecipeManager manager, int expected)
        {
            // Polls up to 50 times with 100 ms pauses, about five seconds, until the Bread/Rye
            // listing has the expected count. The assignment inside the loop condition keeps the
            // last count seen, so on a time-out the stale number is returned and the caller's
            // Assert.Equal shows it.
            int count = 0;
            for (int i = 0; i < 50 && (count = (await manager.GetAllDatasetNamesAsync("Bread", "Rye")).Datasets.Count()) != expected; i++)
                await Task.Delay(100);
            return count;
        }

        [Fact]
        public async Task DatasetIsSavedReadActivatedAndRemoved()
        {
            // A fresh directory per run keeps recipe files from earlier runs out of the listings.
            string directory = StandardTestEndPoint.NewDirectory();
            // Names and initial values alternate: Temperature starts at 20, Layers at 1, Layer0 at
            // sponge and Layer1 at cream.
            var data = StandardTestEndPoint.CreateLocalData("Temperature", "20", "Layers", "1", "Layer0", "sponge", "Layer1", "cream");
            var recipeTypes = new RecipeTypesData
            {
                RecipeTypes = new[]
                {
                    new RecipeTypeData
                    {
                        // Folder management is switched on for Bread only, and all the folder and
                        // dataset calls below use Bread.
                        Name = "Bread", Version = "1", EnableDatasetFolderManagement = true,
                        ParameterGroups = new[]
                        {
                            new RecipeTypeGroupData
                            {
                                // A fixed group of one step whose single Temperature parameter
                                // loads into Local.Temperature, with 20 as its default.
                                Name = "Oven", StepType = RecipeTypeStepType.Fixed, StepCount = 1,
                                Parameters = new[] { new RecipeTypeParameterData { Name = "Temperature", DefaultValue = "20", StepDetails = new[] { new RecipeTypeParameterStepDetailsData { LoadDataPoint = "Local.Temperature" } } } },
                            },
                        },
                    },
                    // The controller tells how many of the two layers are in use.
                    new RecipeTypeData
                    {
                        Name = "Cake", Version = "1",
                        ParameterGroups = new[]
                        {
                            new RecipeTypeGroupData
                            {
                                // Two steps are declared, each with its own load data point, but
                                // Local.Layers, initially 1, gives the effective count, which is
                                // why reading Cake parameters later yields only the sponge step.
                                Name = "Layers", StepType = RecipeTypeStepType.UseEffectiveSteps, StepCount = 2, EffectiveStepCountDataPoint = "Local.Layers",
                                Parameters = new[] { new RecipeTypeParameterData { Name = "Layer", StepDetails = new[] { new RecipeTypeParameterStepDetailsData { LoadDataPoint = "Local.Layer0" }, new RecipeTypeParameterStepDetailsData { LoadDataPoint = "Local.Layer1" } } } },
                            },
                        },
                    },
                },
            };

            using (var storage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(directory)))
            {
                var diagnosis = new DiagnosisAccess();
                // CreateCache hands back the end point through its out parameter so that it can be
                // disposed after the cache.
                var cache = StandardTestEndPoint.CreateCache(directory, data, storage, new GlobalScriptFunctionData[0], diagnosis, out var endPoint);
                var access = new SpecificSimpleValueTagServiceAccess(cache);
                // Recipes are kept under a Recipes subfolder, and the rename further down moves
                // Recipes/Datasets/Bread/Rye directly on disk.
                var manager = new RecipeManager(recipeTypes, new RecipeManagerContext(access, Path.Combine(directory, "Recipes"), diagnosis));

                // Creating the same folder a second time reports AlreadyPlaced rather than a
                // second success, and a folder for an unknown recipe type fails.
                Assert.Equal(RecipeCreateResultType.Succeeded, (await manager.CreateFolderAsync("Bread", "Rye", null)).ResultType);
                Assert.Equal(RecipeCreateResultType.AlreadyPlaced, (await manager.CreateFolderAsync("Bread", "Rye", null)).ResultType);
                Assert.Contains((await manager.GetAllFoldersAsync("Bread")).FolderInfos, a => a.FolderName == "Rye");
                Assert.Equal(RecipeCreateResultType.Failed, (await manager.CreateFolderAsync("NoSuchType", "Rye", null)).ResultType);

                // Saves dataset Dark in Rye with Temperature 230, attributed to tester.
                var saved = await manager.CreateOrSaveDatasetAsync("Bread", "Rye", "Dark", null, false, "first", "dark rye", Temperature("230"), "tester");
                Assert.Equal(RecipeCreateResultType.Succeeded, saved.ResultType);
                Assert.Equal("Dark", (await manager.GetAllDatasetNamesAsync("Bread", "Rye")).Datasets.Single().Name);
                var read = await manager.ReadDatasetAsync("Bread", "Rye", "Dark", null, false);
                Assert.Equal(RecipeReadDatasetResultType.Succeeded, read.ResultType);
                Assert.Equal("230", read.Dataset.Parameters.ParameterGroups.Single().Steps.Single().Parameters.Single().Value);
                // An unknown dataset name gives UnknownDataset rather than a general failure.
                Assert.Equal(RecipeReadDatasetResultType.UnknownDataset, (await manager.ReadDatasetAsync("Bread", "Rye", "Missing", null, false)).ResultType);

                // FromStorageOnly activation loads the stored 230 into Local.Temperature,
                // replacing its initial 20, and makes Dark the active Bread dataset.
                var activated = await manager.ActivateDatasetAsync("Bread", "Rye", "Dark", "dark rye", "first", null, DatasetActivationMode.FromStorageOnly, "tester", null);
                Assert.Equal(RecipeActivateDatasetResultType.Succeeded, activated.ResultType);
                Assert.Equal("230", access.ReadValues(new[] { "Local.Temperature" })[0].Value);
                var active = await manager.ReadActiveDatasetAsync("Bread");
                Assert.Equal(ActiveDatasetState.Activated, active.State);
                Assert.Equal("Dark", active.DatasetName);

                // The active dataset stays; another one goes.
                Assert.Equal(RecipeRemoveResultType.Failed, (await manager.RemoveDatasetAsync("Bread", "Rye", "Dark")).ResultType);
                // Light is saved with null in the two text slots that Dark filled, and with
                // Temperature 200; the count is then polled because the listing catches up with
                // the new file asynchronously.
                await manager.CreateOrSaveDatasetAsync("Bread", "Rye", "Light", null, false, null, null, Temperature("200"), "tester");
                Assert.Equal(2, await DatasetCountAsync(manager, 2));
                // Once Light is removed, only Dark remains listed.
                Assert.Equal(RecipeRemoveResultType.Succeeded, (await manager.RemoveDatasetAsync("Bread", "Rye", "Light")).ResultType);
                Assert.Equal(1, await DatasetCountAsync(manager, 1));
                Assert.Equal("Dark", (await manager.GetAllDatasetNamesAsync("Bread", "Rye")).Datasets.Single().Name);

                // A failed download leaves no dataset loaded.
                var crust = new RecipeDatasetParametersData { ParameterGroups = new[] { new RecipeDatasetGroupData { GroupName = "Crust", Steps = new RecipeDatasetStepData[0] } } };
                // Crust names no group of the Bread type and carries no steps; the FromPlcStatus
                // activation with these parameters returns Error, and afterwards Bread reads
                // NoDatasetLoaded with no dataset, even though Dark was active before.
                Assert.Equal(RecipeActivateDatasetResultType.Error, (await manager.ActivateDatasetAsync("Bread", "Rye", "Dark", null, null, null, DatasetActivationMode.FromPlcStatus, "tester", crust)).ResultType);
                active = await manager.ReadActiveDatasetAsync("Bread");
                Assert.Equal(ActiveDatasetState.NoDatasetLoaded, active.State);
                Assert.Null(active.Dataset);

                // A folder renamed on disk is listed under its new name.
                Directory.Move(Path.Combine(directory, "Recipes", "Datasets", "Bread", "Rye"), Path.Combine(directory, "Recipes", "Datasets", "Bread", "Wheat"));
                // WaitUntil takes a synchronous Func<bool>, so the condition blocks on .Result; it
                // polls every 50 ms for up to 10 seconds until the watcher has picked up Wheat.
                StandardTestEndPoint.WaitUntil(() => manager.GetAllFoldersAsync("Bread").Result.FolderInfos.Any(a => a.FolderName == "Wheat"));

                // With Local.Layers at 1, only the first Cake step (Layer0, sponge) is read back,
                // so each Single call succeeds.
                var layers = await manager.ReadDatasetParametersFromDataPointsAsync("Cake");
                Assert.True(layers.IsSucceeded, layers.ErrorText);
                Assert.Equal("sponge", layers.ParametersData.ParameterGroups.Single().Steps.Single().Parameters.Single().Value);

                // The manager, cache and end point are disposed in that order, and the storage is
                // disposed after them when the using block ends.
                manager.Dispose();
                cache.Dispose();
                endPoint.Dispose();
            }
        }
    }
}
