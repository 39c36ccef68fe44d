using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    /// <summary>
    /// Manages the active dataset.
    /// </summary>
    internal sealed class ActiveDatasetManager
    {
        private DateTime m_LastModifiedOnUtc;
        private ActiveDatasetState m_State;
        private string m_FolderName;
        private string m_DatasetName;
        private string m_DatasetDescription;
        private string m_DatasetComment;
        private int? m_Version;
        private bool m_IsAdjusted;
        private readonly IRecipeTypeContext m_Context;
        private RecipeDatasetData m_ActiveDataset;

        /// <summary>
        /// Gets the folder name of  the active dataset
        /// or <c>null</c>, if there is no active dataset.
        /// </summary>
        public string FolderName
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_FolderName;
            }
        }
        /// <summary>
        /// Gets the name of the active dataset
        /// or <c>null</c>, if there is no active dataset.
        /// </summary>
        public string DatasetName
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_DatasetName;
            }
        }
        /// <summary>
        /// Gets the dataset description of the active dataset
        /// or <c>null</c>, if there is no active dataset.
        /// </summary>
        public string DatasetDescription
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_DatasetDescription;
            }
        }
        /// <summary>
        /// Gets the comment of the active dataset
        /// or <c>null</c>, if there is no active dataset.
        /// </summary>
        public string DatasetComment
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_DatasetComment;
            }
        }
        /// <summary>
        /// Gets the version of the active dataset
        /// or <c>null</c>, if there is no active dataset.
        /// </summary>
        public int? Version
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_Version;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the active dataset is adjusted.
        /// </summary>
        public bool IsAdjusted
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_IsAdjusted;
            }
        }
        /// <summary>
        /// Gets the timestamp of the last modification of the state of the active dataset.
        /// </summary>
        public DateTime LastModifiedOnUtc
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_LastModifiedOnUtc;
            }
        }
        /// <summary>
        /// Gets the state of the active dataset.
        /// </summary>
        public ActiveDatasetState State
        {
            get
            {
                lock (m_MemberAccessLock)
                    return m_State;
            }
        }
        /// <summary>
        /// Gets the recipe type.
        /// </summary>
        public string RecipeType => m_Context.RecipeType;

        private readonly object m_MemberAccessLock = new object();
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ActiveDatasetManager([NotNull] IRecipeTypeContext context)
        {
            m_Context = context ?? throw new ArgumentNullException(nameof(context));

            m_Context.OnlineAccess.UnloadRequest += OnlineAccess_UnloadRequest;

            m_State = ActiveDatasetState.NoDatasetLoaded;
            m_LastModifiedOnUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Activates a dataset.
        /// </summary>
        /// <param name="folderName">Name of the folder in which the dataset should be loaded from.</param>
        /// <param name="datasetName">Name of the dataset.</param>
        /// <param name="datasetDescription">Description of the dataset.</param>
        /// <param name="comment">Comment of the dataset.</param>
        /// <param name="version">Dataset version to load or null to load always the latest version.</param>
        /// <param name="loadMode"><c>DatasetActivationMode.FromStorageOnly</c> to use the dataset from storage unchanged,
        /// <c>DatasetActivationMode.FromStorageAdjusted</c> to use the dataset from storage as adjusted dataset
        /// or <c>DatasetActivationMode.FromPlcStatus</c> to use the provided parameters.</param>
        /// <param name="executedBy">Identifier of user loading the dataset.</param>
        /// <param name="adjustedParameters">Adjusted dataset parameters</param>
        /// <returns>Load dataset result.</returns>
        public ActivateDatasetResult ActivateDataset(
            [NotNull] string folderName,
            [NotNull] string datasetName,
            string datasetDescription,
            string comment,
            int? version,
            DatasetActivationMode loadMode,
            string executedBy,
            RecipeDatasetParametersData adjustedParameters = null)
        {
            // All public operations lock on this instance, so activation, read-back, unload and
            // reads of the active dataset never overlap; the separate member lock only guards the
            // individual fields so property getters stay cheap.
            lock (this)
            {
                if (folderName == null)
                    throw new ArgumentNullException(nameof(folderName));
                if (datasetName == null)
                    throw new ArgumentNullException(nameof(datasetName));

                try
                {
                    RecipeDatasetData data;

                    // Determine dataset values and create dataset to load
                    if (loadMode != DatasetActivationMode.FromPlcStatus)
                    {
                        // FromStorageAdjusted reads the dataset read-only because it is saved
                        // again under the same name after activation if saving adjusted datasets
                        // is enabled.
                        var readResult = RecipeStorageUtilities.ReadDataset(
                            m_Context,
                            folderName,
                            datasetName,
                            version,
                            readStoredAdjustedVersion: loadMode == DatasetActivationMode.FromStorageAdjusted);
                        if (readResult.ResultType != RecipeReadDatasetResultType.Succeeded)
                        {
                            // Only an unknown dataset keeps its own result type; every other read
                            // failure is reported as a generic error with the storage error text.
                            return new ActivateDatasetResult
                            {
                                ResultType = readResult.ResultType == RecipeReadDatasetResultType.UnknownDataset
                                    ? RecipeActivateDatasetResultType.UnknownDataset
                                    : RecipeActivateDatasetResultType.Error,
                                ErrorText = readResult.ErrorText,
                            };
                        }

                        data = readResult.Dataset;
                    }
                    else
                    {
                        // FromPlcStatus builds the dataset from the caller's parameters, so
                        // without them there is nothing to download and activation stops before
                        // the controller is touched.
                        if (adjustedParameters == null)
                        {
                            return new ActivateDatasetResult
                            {
                                ResultType = RecipeActivateDatasetResultType.Error,
                                ErrorText = $"{nameof(adjustedParameters)} not provided",
                            };
                        }

                        data = CreateActiveDataset(adjustedParameters, executedBy);
                    }

                    // Set values in PLC
                    var isLoaded = false;
                    var isCancelled = false;
                    // The activating flag is raised before the permission check and is always
                    // lowered in the finally block, including on cancellation and on exceptions.
                    m_Context.OnlineAccess.SetIsActivating(true);
                    try
                    {
                        if (!m_Context.OnlineAccess.IsDatasetActivationAllowed())
                        {
                            // Marking the run as cancelled keeps the finally block from reporting
                            // an unload, so a refused activation leaves the previous dataset's
                            // state untouched.
                            isCancelled = true;
                            return new ActivateDatasetResult
                            {
                                ResultType = RecipeActivateDatasetResultType.Cancelled,
                                ErrorText = "Activation not allowed by datapoint",
                            };
                        }

                        // Unload current dataset
                        lock (m_MemberAccessLock)
                        {
                            // The old identity is cleared before the download starts, so a failed
                            // or partial download never leaves the previous dataset reported as
                            // active.
                            m_State = ActiveDatasetState.Activating;
                            m_LastModifiedOnUtc = DateTime.UtcNow;

                            m_FolderName = null;
                            m_DatasetName = null;
                            m_DatasetDescription = null;
                            m_DatasetComment = null;
                            m_Version = null;
                            m_IsAdjusted = false;
                        }

                        // Download to PLC
                        if (!m_Context.OnlineAccess.DownloadParameterValues(data.Parameters))
                            throw new NotSupportedException("Recipe download failed");

                        // Set new dataset
                        lock (m_MemberAccessLock)
                        {
                            m_FolderName = folderName;
                            m_DatasetName = datasetName;
                            m_DatasetDescription = datasetDescription;
                            m_DatasetComment = comment;
                            m_Version = version;
                            // Both FromStorageAdjusted and FromPlcStatus count as adjusted; only
                            // FromStorageOnly activates the stored values unchanged.
                            m_IsAdjusted = loadMode != DatasetActivationMode.FromStorageOnly;
                            m_ActiveDataset = data;

                            m_LastModifiedOnUtc = DateTime.UtcNow;
                            m_State = ActiveDatasetState.Activated;
                        }
                        
                        // Save adjusted dataset
                        if (m_Context.SaveAdjustedDataset && loadMode != DatasetActivationMode.FromStorageOnly)
                        {
                            // The save happens after the state is already Activated, so a failed
                            // save returns an error while the controller keeps the downloaded
                            // values and the state stays Activated.
                            var saveResult = RecipeStorageUtilities.CreateOrSaveDataset(m_Context, folderName, datasetName, version, true, null, null, data.Parameters, executedBy, true);
                            if (saveResult.ResultType != RecipeCreateResultType.Succeeded)
                            {
                                isLoaded = true;
                                return new ActivateDatasetResult
                                {
                                    ResultType = RecipeActivateDatasetResultType.Error,
                                    ErrorText = "Could not save adjusted dataset: " + saveResult.ErrorText,
                                };
                            }
                        }
                        // Reached when download and optional save both succeeded; a failed save also
                        // sets it because the state stays Activated. Any other early return or
                        // exception leaves this false so the finally block reports an unload.
                        isLoaded = true;
                    }
                    finally
                    {
                        if (!isCancelled)
                        {
                            if (isLoaded)
                                m_Context.OnlineAccess.AfterLoaded(folderName, datasetName, datasetDescription, version, m_IsAdjusted, m_ActiveDataset);
                            else
                                m_Context.OnlineAccess.AfterUnloaded();
                        }

                        m_Context.OnlineAccess.SetIsActivating(false);
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    // Unload only changes state if it is Activated; a failure while still
                    // Activating resets the state to NoDatasetLoaded here.
                    lock (m_MemberAccessLock)
                    {
                        if (m_State == ActiveDatasetState.Activating)
                        {
                            m_State = ActiveDatasetState.NoDatasetLoaded;
                            m_LastModifiedOnUtc = DateTime.UtcNow;
                            m_ActiveDataset = null;
                        }
                    }
                    UnloadDataset();
                    return new ActivateDatasetResult
                    {
                        ResultType = RecipeActivateDatasetResultType.Error,
                        ErrorText = ex.Message,
                    };
                }

                return new ActivateDatasetResult
                {
                    ResultType = RecipeActivateDatasetResultType.Succeeded,
                };
            }
        }
        /// <summary>
        /// Reads back the parameter values written to the PLC from the PLC;
        /// can be used to create a new recipe from the current values of the PLC.
        /// </summary>
        public ReadDatasetParametersFromDataPointsResult ReadDatasetParametersFromDataPoints()
        {
            lock (this)
            {
                try
                {
                    // When a dataset is active its per-group step counts bound the read-back; with
                    // no active dataset the controller decides the step counts instead.
                    RecipeDatasetParametersData uploadParameters = m_Context.OnlineAccess.GetUploadedParameterValues(GetActiveDatasetStepsCountValuesOrNull());
                    return new ReadDatasetParametersFromDataPointsResult
                    {
                        IsSucceeded = true,
                        ParametersData = uploadParameters
                    };
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return new ReadDatasetParametersFromDataPointsResult
                    {
                        IsSucceeded = false,
                        ErrorText = ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// Unloads the active dataset.
        /// </summary>
        public void UnloadDataset()
        {
            lock (this)
            {
                // Unloading is a no-op unless a dataset is activated, so repeated unload requests
                // do not raise repeated AfterUnloaded notifications.
                if (State != ActiveDatasetState.Activated)
                    return;

                lock (m_MemberAccessLock)
                {
                    m_State = ActiveDatasetState.NoDatasetLoaded;
                    m_LastModifiedOnUtc = DateTime.UtcNow;

                    m_FolderName = null;
                    m_DatasetName = null;
                    m_DatasetDescription = null;
                    m_DatasetComment = null;
                    m_Version = null;
                    m_IsAdjusted = false;
                    m_ActiveDataset = null;
                }

                // The controller side is notified outside the member lock but still under the
                // instance lock, so it cannot interleave with an activation.
                m_Context.OnlineAccess.AfterUnloaded();
            }
        }
        /// <summary>
        /// Gets information about the active dataset.
        /// </summary>
        public ReadActiveDatasetResult ReadActiveDataset()
        {
            lock (this)
            {
                return new ReadActiveDatasetResult
                {
                    State = State,
                    ModifiedOnUtc = LastModifiedOnUtc,
                    IsAdjustedDataset = IsAdjusted,
                    FolderName = FolderName,
                    DatasetName = DatasetName,
                    DatasetDescription = DatasetDescription,
                    Comment = DatasetComment,
                    Version = Version,
                    Dataset = m_ActiveDataset
                };
            }
        }

        /// <summary>
        /// Datasets built from supplied parameters carry no description or comment, and both
        /// timestamps and both user fields take the same caller.
        /// </summary>
        private RecipeDatasetData CreateActiveDataset(RecipeDatasetParametersData adjustedParameters, string executedBy)
        {
            return new RecipeDatasetData
            {
                RecipeType = m_Context.RecipeType,
                RecipeTypeVersion = m_Context.RecipeTypeVersion,
                Comment = null,
                Description = null,
                CreatedOnUtc = DateTime.UtcNow,
                CreatedBy = executedBy,
                ModifiedOnUtc = DateTime.UtcNow,
                ModifiedBy = executedBy,
                Parameters = adjustedParameters
            };
        }

        /// <summary>
        /// Unload requests raised by the online access are routed through the normal unload path
        /// and its instance lock.
        /// </summary>
        private void OnlineAccess_UnloadRequest(object sender, EventArgs e)
        {
            UnloadDataset();
        }
        /// <summary>
        /// Returns null when no dataset is active; the map holds group name to step count,
        /// e.g. a group with 3 steps maps to 3. Duplicate group names would throw on Add.
        /// </summary>
        private Dictionary<string, int> GetActiveDatasetStepsCountValuesOrNull()
        {
            RecipeDatasetData activeDataset;
            lock (m_MemberAccessLock)
            {
                activeDataset = m_ActiveDataset;
            }

            if (activeDataset == null)
                return null;

            var stepsCountValues = new Dictionary<string, int>();
            foreach (var group in activeDataset.Parameters.ParameterGroups)
            {
                stepsCountValues.Add(group.GroupName, group.Steps.Length);
            }

            return stepsCountValues;
        }
    }
}
