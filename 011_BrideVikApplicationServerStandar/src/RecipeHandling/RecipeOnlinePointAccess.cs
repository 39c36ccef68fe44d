/*
 * Moves recipe parameter values between dataset objects and PLC data points. On download, each
 * dataset value is matched by group and parameter name to a load data point in the recipe type
 * definition, and the resulting pairs are written in one call. On upload, the step count of each
 * group comes from the caller or from the type definition, all load data points are read in one
 * call, and a dataset structure shaped like the type definition is built from the values. Calls
 * about the activation lifecycle go to a RecipeSystemDataPointManager created in the constructor,
 * and its UnloadRequest event is raised again with this object as sender.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    /// <summary>
    /// Provides access to the PLC.
    /// </summary>
    public sealed class RecipeOnlinePointAccess : IRecipeOnlinePointAccess, ITickReceiver
    {
        /// <summary>
        /// Occurs when an unload request was forced.
        /// </summary>
        public event EventHandler UnloadRequest;

        private readonly ISimpleDataPointValueAccess m_SimpleDataPointValueAccess;
        private readonly RecipeTypeData m_RecipeTypeData;
        private readonly RecipeSystemDataPointManager m_SystemDataPointManager;
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public RecipeOnlinePointAccess([NotNull] ISimpleDataPointValueAccess simpleDataPointValueAccess, [NotNull] RecipeTypeData recipeTypeData,
            IDiagnosisAccess diagnosisAccess)
        {
            m_SimpleDataPointValueAccess = simpleDataPointValueAccess ?? throw new ArgumentNullException(nameof(simpleDataPointValueAccess));
            m_RecipeTypeData = recipeTypeData ?? throw new ArgumentNullException(nameof(recipeTypeData));
            // The system data point manager uses the same value access and type data;
            // diagnosisAccess is passed on without a null check here.
            m_SystemDataPointManager = new RecipeSystemDataPointManager(simpleDataPointValueAccess, recipeTypeData, diagnosisAccess);
            m_SystemDataPointManager.UnloadRequest += M_SystemDataPointManager_UnloadRequest;
        }

        /// <summary>
        /// Downloads the parameter values of a dataset to PLC.
        /// </summary>
        /// <param name="parametersData">Dataset values.</param>
        /// <returns><c>True</c> if the values were downloaded successfully, otherwise <c>false</c> .</returns>
        public bool DownloadParameterValues(RecipeDatasetParametersData parametersData)
        {
            // Materializing once means both Select projections see the same sequence, so data
            // point i is written with value i.
            var downloadValues = GetDownloadValues(parametersData).ToArray();
            var setValuesResult = m_SimpleDataPointValueAccess.WriteValues(downloadValues.Select(a => a.DataPoint).ToArray(), downloadValues.Select(a => a.Value).ToArray());
            // Any result other than Success gives false; the caller decides how to react.
            return setValuesResult.ResultType == SetControlValuesResult.Success;
        }
        /// <summary>
        /// Reads the parameter values of the recipe type from the PLC.
        /// </summary>
        /// <returns>The uploaded parameter values.</returns>
        /// <param name="stepsCountValues">Key is the group name. Value is the (possibly adjusted) steps count.</param>
        public RecipeDatasetParametersData GetUploadedParameterValues(Dictionary<string, int> stepsCountValues)
        {
            // Determine effective steps
            if (stepsCountValues == null)
            {
                // With no step counts given, they come from the type: a group with StepCount 1
                // gets 1, a fixed group with StepCount 5 gets 5, and a group using effective steps
                // reads its count data point.
                stepsCountValues = new Dictionary<string, int>();
                foreach (var groupData in m_RecipeTypeData.ParameterGroups)
                {
                    if (groupData.StepCount <= 1)
                    {
                        stepsCountValues.Add(groupData.Name, 1);
                    }
                    else if (groupData.StepType != RecipeTypeStepType.UseEffectiveSteps)
                    {
                        stepsCountValues.Add(groupData.Name, groupData.StepCount);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(groupData.EffectiveStepCountDataPoint))
                        {
                            // If this read is null or not Succeeded, no entry is added for the
                            // group, and the lookup in the definition pass throws
                            // KeyNotFoundException.
                            StatusValue count = (m_SimpleDataPointValueAccess.ReadValues(new[] { groupData.EffectiveStepCountDataPoint }))?.FirstOrDefault();
                            if (count != null && count.AccessState == AccessState.Succeeded)
                            {
                                // The value is clamped to at least 1, so a PLC value "0" gives 1
                                // and "4" gives 4; a non-numeric value makes int.Parse throw. The
                                // upper limit is checked further down.
                                int steps = Math.Max(1, int.Parse(count.Value, CultureInfo.InvariantCulture));
                                stepsCountValues.Add(groupData.Name, steps);
                            }
                        }
                        else
                        {
                            stepsCountValues.Add(groupData.Name, 1);
                        }
                    }
                }
            }

            // Create parameters definition
            var dataPoints = new List<string>();
            foreach (var groupData in m_RecipeTypeData.ParameterGroups)
            {
                // Every type group needs an entry, including in a dictionary passed in by the
                // caller; extra keys are ignored.
                int stepCount = stepsCountValues[groupData.Name];
                // For example, a count of 6 for a group with StepCount 5 throws.
                if (stepCount > groupData.StepCount)
                    throw new NotSupportedException("stepsCount exceeds  steps count");

                for (int stepIndex = 0; stepIndex < stepCount; stepIndex++)
                {
                    foreach (var parameterData in groupData.Parameters)
                    {
                        // Only parameters whose step has a load data point are read; the rest get
                        // default values when the output is built.
                        string dataPoint = parameterData?.StepDetails[stepIndex].LoadDataPoint;
                        if (dataPoint != null)
                        {
                            dataPoints.Add(dataPoint);
                        }
                    }
                }
            }

            // Read values
            var loadedStatusValues = m_SimpleDataPointValueAccess.ReadValues(dataPoints.ToArray());
            // The read is all or nothing: a null array or any value not Succeeded aborts the whole
            // upload with an exception.
            if (!AreStatusValuesOkay(loadedStatusValues))
                throw new NotSupportedException("Error while reading datapoints");

            // Create output values      
            var stepsValues = new Dictionary<string, StatusValue>();
            // The pairing is by position, so ReadValues must return one value per requested data
            // point in the same order. A data point listed twice would make Add throw.
            for (var i = 0; i < dataPoints.Count; i++)
            {
                stepsValues.Add(dataPoints[i], loadedStatusValues[i]);
            }

            var parametersData = new RecipeDatasetParametersData();
            var groups = new List<RecipeDatasetGroupData>();
            // The second pass builds one group per type group, with the same step counts as the
            // read list, and one entry per type parameter in each step, in type order.
            foreach (var groupData in m_RecipeTypeData.ParameterGroups)
            {
                var groupSteps = new List<RecipeDatasetStepData>();
                for (int stepIndex = 0; stepIndex < stepsCountValues[groupData.Name]; stepIndex++)
                {
                    var parameters = new List<RecipeDatasetParameterData>();
                    foreach (var parameterData in groupData.Parameters)
                    {
                        string datapoint = parameterData.StepDetails[stepIndex].LoadDataPoint;
                        var dataPointValue = string.Empty;
                        if (datapoint != null)
                        {
                            dataPointValue = stepsValues[datapoint].Value;
                        }
                        else
                        {
                            // Parameters without a load data point take the default value from the
                            // type definition.
                            dataPointValue = parameterData.DefaultValue;
                        }

                        var recipeDatasetParameterData = new RecipeDatasetParameterData()
                        {
                            Name = parameterData.Name,
                            Value = dataPointValue
                        };
                        parameters.Add(recipeDatasetParameterData);
                    }

                    var recipeDatasetStepData = new RecipeDatasetStepData()
                    {
                        StepIndex = stepIndex,
                        Parameters = parameters.ToArray()
                    };
                    groupSteps.Add(recipeDatasetStepData);
                }

                var recipeDatasetGroupData = new RecipeDatasetGroupData()
                {
                    GroupName = groupData.Name,
                    Steps = groupSteps.ToArray()
                };
                groups.Add(recipeDatasetGroupData);
            }

            parametersData.ParameterGroups = groups.ToArray();

            return parametersData;
        }

        /// <summary>
        /// Builds the download list in three parts for each dataset group: the values of its steps,
        /// unused-step values for the type's remaining steps, and the effective step count. For
        /// example, with a type StepCount of 5 and 3 dataset steps, steps 3 and 4 get
        /// UnusedStepValue and the count data point gets "3".
        /// </summary>
        private IEnumerable<RecipeValueDownloadInfo> GetDownloadValues(RecipeDatasetParametersData parametersData)
        {
            var downloadValues = new List<RecipeValueDownloadInfo>();

            // A dataset without groups gives an empty list, so WriteValues gets empty arrays.
            if (parametersData.ParameterGroups == null)
                return downloadValues;

            foreach (var groupData in parametersData.ParameterGroups)
            {
                // First throws InvalidOperationException if a dataset group name is not defined in
                // the recipe type.
                var typeGroupData = m_RecipeTypeData.ParameterGroups.First(a => a.Name == groupData.GroupName);

                // Steps
                for (int iStep = 0; iStep < groupData.Steps.Length; iStep++)
                {
                    var parameters = groupData.Steps[iStep].Parameters;
                    for (int iParameter = 0; iParameter < parameters.Length; iParameter++)
                    {
                        var parameter = parameters[iParameter];

                        // An adjusted value takes precedence over the stored value.
                        var value = parameter.HasAdjustedValue
                            ? parameter.AdjustedValue
                            : parameter.Value;

                        // A parameter name unknown to the type gives a null data point here, and
                        // that entry is removed by the filter at the end.
                        string dataPoint =
                            typeGroupData.Parameters?.FirstOrDefault(a => a.Name == parameter.Name)?.StepDetails[iStep]
                                .LoadDataPoint;

                        downloadValues.Add(new RecipeValueDownloadInfo(dataPoint, value));
                    }
                }

                // Unused steps
                for (int iStep = groupData.Steps.Length; iStep < typeGroupData.StepCount; iStep++)
                {
                    if (typeGroupData.Parameters != null)
                    {
                        foreach (var typeParameter in typeGroupData.Parameters)
                        {
                            // Only parameters with an enabled unused-step value are written for
                            // steps beyond the dataset's count; other data points keep their
                            // current PLC values.
                            if (typeParameter.IsUnusedStepValueEnabled)
                            {
                                string dataPoint =
                                    typeGroupData.Parameters?.FirstOrDefault(a => a.Name == typeParameter.Name)
                                        ?.StepDetails[iStep].LoadDataPoint;

                                if (!string.IsNullOrEmpty(dataPoint))
                                {
                                    downloadValues.Add(new RecipeValueDownloadInfo(dataPoint, typeParameter.UnusedStepValue));
                                }
                            }
                        }
                    }
                }

                // Steps count
                if (!string.IsNullOrEmpty(typeGroupData.EffectiveStepCountDataPoint))
                {
                    // The count is written as an invariant-culture string, matching how the upload
                    // parses it.
                    downloadValues.Add(new RecipeValueDownloadInfo(
                        dataPoint: typeGroupData.EffectiveStepCountDataPoint,
                        value: groupData.Steps.Length.ToString(CultureInfo.InvariantCulture)));
                }
            }

            // Entries without a data point are dropped so the write never addresses an empty data
            // point name.
            return downloadValues.Where(a => !string.IsNullOrEmpty(a.DataPoint)).ToArray();
        }

        private bool AreStatusValuesOkay(StatusValue[] effectiveSteps)
        {
            if (effectiveSteps == null)
                return false;

            if (effectiveSteps.Any(a => a.AccessState != AccessState.Succeeded))
                return false;

            return true;
        }
        /// <summary>
        /// Must be called after activating an recipe.
        /// </summary>
        public void AfterLoaded(string folder, string datasetName, string datasetDescription, int? version, bool isAdjusted, RecipeDatasetData data)
        {
            // The manager receives the details of the newly loaded dataset.
            m_SystemDataPointManager.AfterLoaded(folder, datasetName, datasetDescription, version, isAdjusted, data);
        }
        /// <summary>
        /// Must be called after unloading a recipe.
        /// </summary>
        public void AfterUnloaded()
        {
            m_SystemDataPointManager.AfterUnloaded();
        }
        /// <summary>
        /// Must be called when activating state has changed (is activating or not)
        /// </summary>
        public void SetIsActivating(bool isActivating)
        {
            // The manager is told whether activation is in progress; the caller sets this before
            // downloading and clears it afterwards.
            m_SystemDataPointManager.SetIsActivating(isActivating);
        }
        /// <summary>
        /// Checks if activation is allowed
        /// </summary>
        /// <returns>True, if all systems are okay and dataset can be activated</returns>
        public bool IsDatasetActivationAllowed()
        {
            return m_SystemDataPointManager.IsDatasetActivationAllowed();
        }
        /// <summary>
        /// Forwards the periodic tick to the system data point manager.
        /// </summary>
        public void Tick()
        {
            m_SystemDataPointManager.Tick();
        }
        private void M_SystemDataPointManager_UnloadRequest(object sender, EventArgs e)
        {
            // A request from the system manager is raised again with this object as sender;
            // subscribers unload the active dataset in response.
            UnloadRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
