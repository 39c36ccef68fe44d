/*
 * Defines the serializable reply messages for recipe operations, plain property holders with no
 * logic. Replies report their outcome in one of two ways: a bool IsSucceeded with ErrorText, or a
 * ResultType enum with ErrorText. Payload properties sit next to these. DatasetNameInfo and
 * RecipeFolderInfo are item types carried inside other results rather than replies of their own.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Returns the dataset along with the outcome. This class does not tie whether Dataset is
    /// filled to any particular ResultType.
    /// </summary>
    [DataContract]
    public class ActivateDatasetResult
    {
        [DataMember]
        public RecipeActivateDatasetResultType ResultType { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public RecipeDatasetData Dataset { get; set; }
    }

    [DataContract]
    public class DatasetNameInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The property type does not enforce UTC. A DateTime whose Kind is Local or Unspecified is
        /// serialized with that Kind rather than converted.
        /// </summary>
        [DataMember]
        public DateTime ModifiedOnUtc { get; set; }
    }

    [DataContract]
    public class GetAllDatasetNamesResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        /// <summary>
        /// Typed as IEnumerable rather than as an array like the other list results here. The
        /// serializer enumerates it when writing, so a deferred query assigned here runs at
        /// serialization time.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.IEnumerable<DatasetNameInfo> Datasets { get; set; }
    }

    [DataContract]
    public class GetAllFoldersResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public RecipeFolderInfo[] FolderInfos { get; set; }
    }

    [DataContract]
    public class GetNextDatasetVersionResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        /// <summary>
        /// A plain int that holds 0 unless set, so a failed reply still carries a number;
        /// IsSucceeded is what separates the two cases.
        /// </summary>
        [DataMember]
        public int NextVersion { get; set; }
    }

    /// <summary>
    /// When HasAdjustedDataset is false, ModifiedOnUtc and ModifiedBy hold whatever the sender
    /// left, which is DateTime.MinValue and null unless set.
    /// </summary>
    [DataContract]
    public class HasAdjustedDatasetResult
    {
        [DataMember]
        public bool HasAdjustedDataset { get; set; }

        [DataMember]
        public DateTime ModifiedOnUtc { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// Reports the active dataset through the same folder, dataset and version fields a
    /// ReadDatasetRequest sends. Version is nullable while ModifiedOnUtc is not, so an unset time
    /// arrives as DateTime.MinValue rather than null.
    /// </summary>
    [DataContract]
    public class ReadActiveDatasetResult
    {
        [DataMember]
        public ActiveDatasetState State { get; set; }

        [DataMember]
        public bool IsAdjustedDataset { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }

        [DataMember]
        public string DatasetDescription { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public int? Version { get; set; }

        [DataMember]
        public DateTime ModifiedOnUtc { get; set; }

        [DataMember]
        public RecipeDatasetData Dataset { get; set; }

        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }
    }

    [DataContract]
    public class ReadDatasetParametersFromDataPointsResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public RecipeDatasetParametersData ParametersData { get; set; }
    }

    /// <summary>
    /// Same shape as ActivateDatasetResult, but ResultType is a different enum, so the two types
    /// are not interchangeable.
    /// </summary>
    [DataContract]
    public class ReadDatasetResult
    {
        [DataMember]
        public RecipeReadDatasetResultType ResultType { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public RecipeDatasetData Dataset { get; set; }
    }

    [DataContract]
    public class RecipeCreateResult
    {
        [DataMember]
        public RecipeCreateResultType ResultType { get; set; }

        [DataMember]
        public string ErrorText { get; set; }
    }

    [DataContract]
    public class RecipeDatasetInfosResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public RecipeDatasetInfo[] DatasetInfos { get; set; }
    }

    [DataContract]
    public class RecipeEditResult
    {
        [DataMember]
        public bool IsSucceeded { get; set; }

        [DataMember]
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// Item type of GetAllFoldersResult.FolderInfos. StorageType is a plain string, like the
    /// StorageTypeName sent in CreateFolderRequest.
    /// </summary>
    [DataContract]
    public class RecipeFolderInfo
    {
        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string StorageType { get; set; }
    }

    [DataContract]
    public class RecipeRemoveResult
    {
        [DataMember]
        public RecipeRemoveResultType ResultType { get; set; }

        [DataMember]
        public string ErrorText { get; set; }
    }
}
