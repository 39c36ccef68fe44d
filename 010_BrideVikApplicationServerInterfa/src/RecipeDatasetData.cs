using System.Runtime.Serialization;
using System;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents data of a dataset including version, name, description and other parameters.
    /// </summary>
    [DataContract]
    public class RecipeDatasetData
    {
        /// <summary>
        /// Gets or sets the name of the recipe type.
        /// </summary>
        /// <value>
        /// The name of the recipe type.
        /// </value>
        [DataMember]
        public string RecipeType { get; set; }

        /// <summary>
        /// Gets or sets the version of the recipe type.
        /// </summary>
        /// <value>
        /// The version of the recipe type.
        /// </value>
        [DataMember]
        public string RecipeTypeVersion { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the creation time (UTC).
        /// </summary>
        /// <value>
        /// The creation time (UTC).
        /// </value>
        [DataMember]
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        [DataMember]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the modified time (UTC).
        /// </summary>
        /// <value>
        /// The modified time (UTC).
        /// </value>
        [DataMember]
        public DateTime ModifiedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the modified by.
        /// </summary>
        /// <value>
        /// The modified by.
        /// </value>
        [DataMember]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        [DataMember]
        public RecipeDatasetParametersData Parameters { get; set; }
    }

    /// <summary>
    /// Represents the groups defined in a recipe dataset.
    /// </summary>
    [DataContract]
    public class RecipeDatasetGroupData
    {
        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        [DataMember]
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the steps.
        /// </summary>
        /// <value>
        /// The steps.
        /// </value>
        [DataMember]
        public RecipeDatasetStepData[] Steps { get; set; }
    }

    /// <summary>
    /// Represents a dataset (name and description) within a recipe type.
    /// </summary>
    [DataContract]
    public class RecipeDatasetInfo
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember]
        public int? Version { get; set; }

        /// <summary>
        /// Gets or sets the modified on UTC date and time.
        /// </summary>
        /// <value>
        /// The modified on UTC date and time.
        /// </value>
        [DataMember]
        public DateTime ModifiedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the name of the user that requested the modification.
        /// </summary>
        /// <value>
        /// The user that requested the modification.
        /// </value>
        [DataMember]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the created on UTC date and time.
        /// </summary>
        /// <value>
        /// The created on UTC date and time.
        /// </value>
        [DataMember]
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the name of the user that requested the creation.
        /// </summary>
        /// <value>
        /// The user that requested the creation.
        /// </value>
        [DataMember]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has an adjusted dataset.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has an adjusted dataset; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool HasAdjustedDataset { get; set; }
    }

    /// <summary>
    /// Represents a parameter in a recipe dataset.
    /// </summary>
    [DataContract]
    public class RecipeDatasetParameterData
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is adjustable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is adjustable; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsAdjustable { get; set; }

        /// <summary>
        /// Gets or sets the minimum bound of allowed adjustments.
        /// </summary>
        /// <value>
        /// The adjustment minimum.
        /// </value>
        [DataMember]
        public string AdjustmentMinimum { get; set; }

        /// <summary>
        /// Gets or sets the maximum bound of allowed adjustments.
        /// </summary>
        /// <value>
        /// The adjustment maximum.
        /// </value>
        [DataMember]
        public string AdjustmentMaximum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has an adjusted value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has an adjusted value; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool HasAdjustedValue { get; set; }

        /// <summary>
        /// Gets or sets the adjusted value.
        /// </summary>
        /// <value>
        /// The adjusted value.
        /// </value>
        [DataMember]
        public string AdjustedValue { get; set; }
    }

    /// <summary>
    /// Represents an encapsulation for a collection of parameter groups (dimensions).
    /// </summary>
    [DataContract]
    public class RecipeDatasetParametersData
    {
        /// <summary>
        /// Gets or sets the parameter groups (dimensions).
        /// </summary>
        /// <value>
        /// The parameter groups (dimensions).
        /// </value>
        [DataMember]
        public RecipeDatasetGroupData[] ParameterGroups { get; set; }
    }

    /// <summary>
    /// Represents the steps defined in a recipe dataset.
    /// </summary>
    [DataContract]
    public class RecipeDatasetStepData
    {
        /// <summary>
        /// Gets or sets the index of the step.
        /// </summary>
        /// <value>
        /// The index of the step.
        /// </value>
        [DataMember]
        public int StepIndex { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        [DataMember]
        public RecipeDatasetParameterData[] Parameters { get; set; }
    }

    /// <summary>
    /// Represents a request containing a user token and other parameters to dataset activation.
    /// </summary>
    [DataContract]
    public class ActivateDatasetRequest
    {
        /// <summary>
        /// Gets or sets the user token.
        /// </summary>
        /// <value>
        /// The user token.
        /// </value>
        [DataMember]
        public string UserToken { get; set; }

        /// <summary>
        /// Gets or sets the name of the recipe type.
        /// </summary>
        /// <value>
        /// The name of the recipe type.
        /// </value>
        [DataMember]
        public string RecipeTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the (dataset) folder.
        /// </summary>
        /// <value>
        /// The name of the (dataset) folder.
        /// </value>
        [DataMember]
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets the name of the dataset.
        /// </summary>
        /// <value>
        /// The name of the dataset.
        /// </value>
        [DataMember]
        public string DatasetName { get; set; }

        /// <summary>
        /// Gets or sets the dataset description.
        /// </summary>
        /// <value>
        /// The dataset description.
        /// </value>
        [DataMember]
        public string DatasetDescription { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the optional dataset version to validate against.
        /// </summary>
        /// <value>
        /// The optional dataset version to validate against.
        /// </value>
        [DataMember]
        public int? Version { get; set; }

        /// <summary>
        /// Gets or sets the activate dataset mode.
        /// </summary>
        /// <value>
        /// The activate dataset mode.
        /// </value>
        [DataMember]
        public DatasetActivationMode ActivateDatasetMode { get; set; }

        /// <summary>
        /// Gets or sets the adjusted parameters data.
        /// </summary>
        /// <value>
        /// The adjusted parameters data.
        /// </value>
        [DataMember]
        public RecipeDatasetParametersData AdjustedParametersData { get; set; }
    }
}
