/*
 * Describes recipe type configuration as a serializable tree. RecipeTypesData holds the recipe
 * types. Each RecipeTypeData lists parameter groups, which list parameters, which list per-step
 * details. Separately, each RecipeTypeData lists predefined storages, which list predefined
 * datasets with their parameter values. Feature switches such as EnableDatasetVersioning travel as
 * bools, and the *DataPoint properties carry data point names as plain strings.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class RecipeTypeData
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// A string here, unlike the int? dataset versions in the recipe requests, so the type
        /// implies no numeric ordering.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public RecipeTypePredefinedStorageData[] PredefinedStorages { get; set; }

        [DataMember]
        public RecipeTypeGroupData[] ParameterGroups { get; set; }

        [DataMember]
        public bool EnableDatasetVersioning { get; set; }

        [DataMember]
        public bool EnableAdjustBeforeActivation { get; set; }

        [DataMember]
        public bool EnableDatasetFolderManagement { get; set; }

        [DataMember]
        public bool EnableDatasetDescription { get; set; }

        [DataMember]
        public bool SaveAdjustedParameters { get; set; }

        /// <summary>
        /// This and the other *DataPoint properties are names held as text, with no validation in
        /// this class.
        /// </summary>
        [DataMember]
        public string IsRecipeActiveDataPoint { get; set; }

        [DataMember]
        public string ActiveRecipeFullPathDataPoint { get; set; }

        [DataMember]
        public string RecipeLoadedDataPoint { get; set; }

        [DataMember]
        public string RecipeUnloadedDataPoint { get; set; }

        [DataMember]
        public string UnloadRecipeDataPoint { get; set; }

        [DataMember]
        public string IsWithinDatasetActivationDataPoint { get; set; }

        [DataMember]
        public string IsDatasetActivationAllowedDataPoint { get; set; }
    }

    [DataContract]
    public class RecipeTypeGroupData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public RecipeTypeStepType StepType { get; set; }

        /// <summary>
        /// A fixed count sits next to the name of a data point. Nothing in these classes ties the
        /// length of a parameter's StepDetails to this StepCount.
        /// </summary>
        [DataMember]
        public int StepCount { get; set; }

        [DataMember]
        public string EffectiveStepCountDataPoint { get; set; }

        [DataMember]
        public RecipeTypeParameterData[] Parameters { get; set; }
    }

    [DataContract]
    public class RecipeTypeParameterData
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue and UnusedStepValue are strings, so the parameter's value type is not
        /// carried here. UnusedStepValue pairs with the IsUnusedStepValueEnabled switch.
        /// </summary>
        [DataMember]
        public string DefaultValue { get; set; }

        [DataMember]
        public bool IsUnusedStepValueEnabled { get; set; }

        [DataMember]
        public string UnusedStepValue { get; set; }

        [DataMember]
        public RecipeTypeParameterStepDetailsData[] StepDetails { get; set; }
    }

    [DataContract]
    public class RecipeTypeParameterStepDetailsData
    {
        [DataMember]
        public string LoadDataPoint { get; set; }
    }

    [DataContract]
    public class RecipeTypePredefinedDatasetData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Predefined dataset values use the same RecipeDatasetParametersData type that
        /// CreateOrSaveDatasetRequest sends as NewParameters.
        /// </summary>
        [DataMember]
        public RecipeDatasetParametersData Parameters { get; set; }
    }

    [DataContract]
    public class RecipeTypePredefinedStorageData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string StorageType { get; set; }

        [DataMember]
        public RecipeTypePredefinedDatasetData[] Datasets { get; set; }
    }

    [DataContract]
    public class RecipeTypesData
    {
        /// <summary>
        /// A string rather than a Guid, so its format is not checked on deserialization.
        /// </summary>
        [DataMember]
        public string ConfigurationGuid { get; set; }

        [DataMember]
        public RecipeTypeData[] RecipeTypes { get; set; }
    }

    /// <summary>
    /// No other type in this file references it.
    /// </summary>
    [DataContract]
    public class RecipeTypeStorageTypeData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
