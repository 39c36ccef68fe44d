/*
 * Defines the serializable request messages for recipe operations, each a flat set of properties
 * with no behaviour. Every request carries a UserToken and a RecipeTypeName. Most then narrow the
 * target with FolderName, DatasetName and an optional Version, so the fields read as a path from
 * recipe type to folder to dataset to version. Only members marked [DataMember] are serialized.
 * They go out under their property names and, with no Order set, in alphabetical order within each
 * type, so renaming a property changes the wire format.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Names the folder to create and, as a plain string, the storage type it should use. Nothing
    /// in this class restricts which names are accepted.
    /// </summary>
    [DataContract]
    public class CreateFolderRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string StorageTypeName { get; set; }
    }

    /// <summary>
    /// Combines the dataset's location with the New* payload. ShouldOverride is a plain bool, so a
    /// sender that leaves it out deserializes as false, because DataContractSerializer leaves
    /// missing members at their default.
    /// </summary>
    [DataContract]
    public class CreateOrSaveDatasetRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }

        /// <summary>
        /// Nullable, so null travels as its own value, distinct from every version number including
        /// 0.
        /// </summary>
        [DataMember]
        public int? Version { get; set; }

        [DataMember]
        public bool ShouldOverride { get; set; }

        [DataMember]
        public string NewComment { get; set; }

        [DataMember]
        public string NewDescription { get; set; }

        [DataMember]
        public RecipeDatasetParametersData NewParameters { get; set; }
    }

    /// <summary>
    /// FolderName identifies the folder and NewStorageTypeName is the only value to change. This
    /// message holds no field for a new folder name.
    /// </summary>
    [DataContract]
    public class EditFolderRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string NewStorageTypeName { get; set; }
    }

    /// <summary>
    /// Has the same members as GetAllDatasetNamesRequest, GetAllLatestDatasetVersionInfosRequest
    /// and RemoveFolderRequest. Each stays its own class because the class name is the default data
    /// contract name, so merging them would change the contract seen on the wire.
    /// </summary>
    [DataContract]
    public class GetAllDatasetInfosRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }
    }

    [DataContract]
    public class GetAllDatasetNamesRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }
    }

    [DataContract]
    public class GetAllDatasetVersionInfosRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }
    }

    [DataContract]
    public class GetAllFoldersRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }
    }

    [DataContract]
    public class GetAllLatestDatasetVersionInfosRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }
    }

    /// <summary>
    /// Addresses a dataset but has no Version member. The version comes back as NextVersion in
    /// GetNextDatasetVersionResult.
    /// </summary>
    [DataContract]
    public class GetNextVersionRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }
    }

    /// <summary>
    /// Addresses a dataset and version the same way ReadDatasetRequest does, but without the
    /// ReadStoredAdjustedDataset flag.
    /// </summary>
    [DataContract]
    public class HasAdjustedDatasetRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }

        [DataMember]
        public int? Version { get; set; }
    }

    /// <summary>
    /// Addresses only a recipe type, with no folder or dataset name. ReadActiveDatasetResult
    /// returns the folder, dataset name and version.
    /// </summary>
    [DataContract]
    public class ReadActiveDatasetRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }
    }

    [DataContract]
    public class ReadDatasetParametersFromDataPointsRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }
    }

    [DataContract]
    public class ReadDatasetRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }

        [DataMember]
        public int? Version { get; set; }

        /// <summary>
        /// A plain bool, so an omitted value deserializes as false.
        /// </summary>
        [DataMember]
        public bool ReadStoredAdjustedDataset { get; set; }
    }

    /// <summary>
    /// Carries no Version, so it addresses a dataset by recipe type, folder and name alone.
    /// </summary>
    [DataContract]
    public class RemoveDatasetRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public string DatasetName { get; set; }
    }

    [DataContract]
    public class RemoveFolderRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string RecipeTypeName { get; set; }

        [DataMember]
        public string FolderName { get; set; }
    }
}
