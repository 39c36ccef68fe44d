/*
 * Mirrors the state of one recipe type onto optional data points and polls command data points for
 * requests. The up/download code calls AfterLoaded and AfterUnloaded, which write the active flag,
 * the displayed dataset path, effective step counts and a loaded or unloaded trigger through
 * ISimpleDataPointValueAccess. Tick reads the registered command data points and calls the mapped
 * handler for each one set to "1". The unload command raises UnloadRequest and resets its data
 * point. Every data point name comes from RecipeTypeData, and an empty name skips that write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    /// <summary>
    /// Handles the system data points for a recipe type without up/download handling.
    /// Up/download handling has to be done by the using class.
    /// </summary>
	internal sealed class RecipeSystemDataPointManager : ITickReceiver
    {
        private readonly ISimpleDataPointValueAccess m_SimpleDataPointValueAccess;
        private readonly RecipeTypeData m_RecipeTypeData;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        /// <summary>
        /// Pairs each command data point name with its handler. Only the unload command is
        /// registered, and only when its data point is configured; otherwise Tick does nothing.
        /// </summary>
        private readonly List<Tuple<string, CommandFunc>> m_CommandMappings;

        public delegate void CommandFunc(string dataPoint);

        public event EventHandler UnloadRequest;

        public RecipeSystemDataPointManager(
            [NotNull] ISimpleDataPointValueAccess simpleDataPointValueAccess,
            [NotNull] RecipeTypeData recipeTypeData,
            [NotNull] IDiagnosisAccess diagnosisAccess)
        {
            m_SimpleDataPointValueAccess = simpleDataPointValueAccess ?? throw new ArgumentNullException(nameof(simpleDataPointValueAccess));
            m_RecipeTypeData = recipeTypeData ?? throw new ArgumentNullException(nameof(recipeTypeData));
            m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));

            m_CommandMappings = new List<Tuple<string, CommandFunc>>();
            if (!string.IsNullOrEmpty(m_RecipeTypeData.UnloadRecipeDataPoint))
            {
                m_CommandMappings.Add(new Tuple<string, CommandFunc>(m_RecipeTypeData.UnloadRecipeDataPoint, HandleUnloadRequestCommand));
            }

            // Clearing the path and the active flag here makes those data points show no recipe
            // until AfterLoaded runs.
            SetActiveDatasetPath(null, null, null, null, false);
            SetIsActiveDataPoint(false);
        }

        /// <summary>
        /// Called by up/download handling after loading recipe to update common recipe data points.
        /// </summary>
        public void AfterLoaded(
            [NotNull] string folderName,
            [NotNull] string datasetName,
            string datasetDescription,
            int? version,
            bool isAdjusted,
            [NotNull] RecipeDatasetData data)
        {
            if (folderName == null)
            {
                throw new ArgumentNullException(nameof(folderName));
            }

            if (datasetName == null)
            {
                throw new ArgumentNullException(nameof(datasetName));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Holds one count per type group that has an effective step count data point. All
            // counts are written in a single WriteValues call, with names and values at matching
            // positions.
            var effectiveStepCountValues = new List<Tuple<string, string>>();
            foreach (var group in m_RecipeTypeData.ParameterGroups)
            {
                if (!string.IsNullOrEmpty(group.EffectiveStepCountDataPoint))
                {
                    // GetEffectiveSteps uses First, so the dataset must contain a group with this
                    // type group's name. Otherwise an InvalidOperationException is thrown before
                    // anything is written.
                    int steps = GetEffectiveSteps(data, group.Name);
                    var item = new Tuple<string, string>(group.EffectiveStepCountDataPoint, steps.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    effectiveStepCountValues.Add(item);
                }
            }

            if (effectiveStepCountValues.Count > 0)
            {
                m_SimpleDataPointValueAccess.WriteValues(
                    effectiveStepCountValues.Select(a => a.Item1).ToArray(),
                    effectiveStepCountValues.Select(a => a.Item2).ToArray());
            }

            // The flag and path are written before the loaded trigger, so the trigger is the last
            // value set.
            SetIsActiveDataPoint(true);
            SetActiveDatasetPath(folderName, datasetName, datasetDescription, version, isAdjusted);

            TriggerDataPoint(m_RecipeTypeData.RecipeLoadedDataPoint);
        }

        /// <summary>
        /// Called by up/download handling after unloading recipe.
        /// </summary>
        public void AfterUnloaded()
        {
            SetIsActiveDataPoint(false);
            SetActiveDatasetPath(null, null, null, null, false);
            TriggerDataPoint(m_RecipeTypeData.RecipeUnloadedDataPoint);
        }

        /// <summary>
        /// Sets the is activating data point.
        /// </summary>
        /// <param name="isActivating">If set to <c>true</c> is activating.</param>
        public void SetIsActivating(bool isActivating)
        {
            // Writes "1" or "0". Failures are traced and swallowed, so a failing write does not
            // reach the caller.
            try
            {
                string dataPoint = m_RecipeTypeData.IsWithinDatasetActivationDataPoint;
                if (string.IsNullOrEmpty(dataPoint))
                {
                    return;
                }

                m_SimpleDataPointValueAccess.WriteValues(
                    new[] { dataPoint },
                    new[] { isActivating ? "1" : "0" });
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        /// <summary>
        /// Determines if setting a new recipe is allowed.
        /// </summary>
        public bool IsDatasetActivationAllowed()
        {
            // Returns true when no data point is configured. A null result, a failed read, any
            // value other than exactly "1", or an exception all deny activation.
            try
            {
                string dataPoint = m_RecipeTypeData.IsDatasetActivationAllowedDataPoint;
                if (string.IsNullOrEmpty(dataPoint))
                {
                    return true;
                }

                var value = m_SimpleDataPointValueAccess.ReadValues(new[] { dataPoint })?.FirstOrDefault();
                if (value == null)
                {
                    return false;
                }

                if (value.AccessState == AccessState.Succeeded)
                {
                    return "1".Equals(value.Value);
                }

                return false;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the recipe commands from already subscribed data points and handles them.
        /// </summary>
        public void Tick()
        {
            if (m_CommandMappings.Count == 0)
            {
                return;
            }

            var dataPoints = m_CommandMappings.Select(a => a.Item1).ToList();

            // Results are looked up by each name's position in dataPoints, which relies on
            // ReadValues returning them in request order. A null result skips this tick.
            var values = m_SimpleDataPointValueAccess.ReadValues(dataPoints.ToArray());
            if (values == null)
            {
                // Error
                return;
            }

            foreach (var commandMapping in m_CommandMappings)
            {
                // IndexOf returns the first match, so duplicate names would all use the first
                // value.
                int index = dataPoints.IndexOf(commandMapping.Item1);
                var value = values[index];
                // Because this is polled, a command left at "1" fires again on every tick until
                // its handler resets it.
                if (value.AccessState == AccessState.Succeeded && value.Value == "1")
                {
                    // Handle command
                    // Reset of command data point is handled in corresponding handling method
                    commandMapping.Item2(commandMapping.Item1);
                }
            }
        }

        private void HandleUnloadRequestCommand(string dataPoint)
        {
            // The event is raised before the reset. If a handler throws, the data point stays at
            // "1" and the request repeats on the next tick.
            UnloadRequest?.Invoke(this, EventArgs.Empty);
            m_SimpleDataPointValueAccess.WriteValues(new[] { dataPoint }, new[] { "0" });
        }

        private void SetIsActiveDataPoint(bool isActive)
        {
            string dataPoint = m_RecipeTypeData.IsRecipeActiveDataPoint;
            if (string.IsNullOrEmpty(dataPoint))
            {
                return;
            }

            m_SimpleDataPointValueAccess.WriteValues(
                new[] { dataPoint },
                new[] { isActive ? "1" : "0" });
        }

        /// <summary>
        /// With no dataset name, the written path is null, which clears the display. Otherwise the
        /// text comes from BuildDatasetDisplayPath, using the type's folder and description
        /// settings.
        /// </summary>
        private void SetActiveDatasetPath(
            string folderName,
            string datasetName,
            string description,
            int? version,
            bool isAdjusted)
        {
            string dataPoint = m_RecipeTypeData.ActiveRecipeFullPathDataPoint;
            if (string.IsNullOrEmpty(dataPoint))
            {
                return;
            }

            string path = null;
            if (!string.IsNullOrEmpty(datasetName))
            {
                path = RecipeDatasetPathUtilities.BuildDatasetDisplayPath(
                    m_RecipeTypeData.EnableDatasetFolderManagement,
                    m_RecipeTypeData.EnableDatasetDescription,
                    folderName,
                    datasetName,
                    description,
                    version,
                    isAdjusted);
            }

            m_SimpleDataPointValueAccess.WriteValues(
                new[] { dataPoint },
                new[] { path });
        }

        /// <summary>
        /// The effective step count is the length of the matching group's Steps array.
        /// data.Parameters and that array must not be null.
        /// </summary>
        private int GetEffectiveSteps(RecipeDatasetData data, string typeGroupName)
        {
            var datasetGroup = data.Parameters.ParameterGroups.First(a => a.GroupName == typeGroupName);
            return datasetGroup.Steps.Length;
        }

        /// <summary>
        /// Sets the trigger to "1"; nothing in this class resets it.
        /// </summary>
        private void TriggerDataPoint(string triggerDataPoint)
        {
            if (string.IsNullOrEmpty(triggerDataPoint))
            {
                return;
            }

            m_SimpleDataPointValueAccess.WriteValues(
                new[] { triggerDataPoint },
                new[] { "1" });
        }
    }
}
