using System.ServiceModel;
using System.ServiceModel.Web;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Contract for recipe folders and versioned parameter datasets; every operation uses WebInvoke
    /// with its default POST method and message formats.
    /// </summary>
    [ServiceContract]
    public interface IRecipeService
    {
        #region Methods

        #region Folder

        /// <summary>
        /// This method returns all subfolders of a given folder (included if the given folder is the recipe root).
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        GetAllFoldersResult GetAllFolders(GetAllFoldersRequest request);

        /// <summary>
        /// This method creates a sub-folder and return the status. This allows also intermediate nodes to be added.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeCreateResult CreateFolder(CreateFolderRequest request);

        /// <summary>
        /// This method edits a subfolder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeEditResult EditFolder(EditFolderRequest request);

        /// <summary>
        /// This method removes a subfolder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeRemoveResult RemoveFolder(RemoveFolderRequest request);

        #endregion

        #region Dataset

        /// <summary>
        /// This method returns all dataset names in the folder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        GetAllDatasetNamesResult GetAllDatasetNames(GetAllDatasetNamesRequest request);

        /// <summary>
        /// This method returns dataset version infos in the folder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeDatasetInfosResult GetAllDatasetVersionInfos(GetAllDatasetVersionInfosRequest request);

        /// <summary>
        /// This method returns only the newest dataset version infos in the folder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeDatasetInfosResult GetAllLatestDatasetVersionInfos(GetAllLatestDatasetVersionInfosRequest request);

        /// <summary>
        /// This method returns only the newest dataset infos (version infos + dataset) in the folder.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeDatasetInfosResult GetAllDatasetInfos(GetAllDatasetInfosRequest request);

        /// <summary>
        /// This method creates a dataset or saves dataset changes. It also creates a new version for this change and returns the status.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="WrongVersionException"></exception>
        /// <exception cref="DatasetValueRetrievalException"></exception>
        /// <exception cref="DatasetPersistException"></exception>
        [OperationContract, WebInvoke]
        RecipeCreateResult CreateOrSaveDataset(CreateOrSaveDatasetRequest request);

        /// <summary>
        /// This method removes all dataset versions under this name and returns the status.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        RecipeRemoveResult RemoveDataset(RemoveDatasetRequest request);

        /// <summary>
        /// This method returns the next dataset version number from the given request.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        GetNextDatasetVersionResult GetNextDatasetVersion(GetNextVersionRequest request);

        /// <summary>
        /// This method returns whether the given dataset in the request is different from what is stored in the data base.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="DatasetValueRetrievalException"></exception>
        /// <exception cref="DatasetNotFoundException"></exception>
        /// <exception cref="RecipeFolderNotFoundException"></exception>
        /// <exception cref="WrongVersionException"></exception>
        [OperationContract, WebInvoke]
        HasAdjustedDatasetResult HasAdjustedDataset(HasAdjustedDatasetRequest request);

        /// <summary>
        /// This method returns one specific dataset version.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        ReadDatasetResult ReadDataset(ReadDatasetRequest request);

        /// <summary>
        /// This method returns the active dataset version.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        ReadActiveDatasetResult ReadActiveDataset(ReadActiveDatasetRequest request);

        /// <summary>
        /// This method activates a specific dataset version and set its parameters as current in HSS.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="DatasetNotFoundException"></exception>
        [OperationContract, WebInvoke]
        ActivateDatasetResult ActivateDataset(ActivateDatasetRequest request);

        /// <summary>
        /// This method reads the parameter-set associated with the dataset string identifier by using the datapoints in the string.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="NoConnectionException"></exception>
        /// <exception cref="AccessDeniedException"></exception>
        /// <exception cref="EndPointAccessException"></exception>
        [OperationContract, WebInvoke]
        ReadDatasetParametersFromDataPointsResult ReadDatasetParametersFromDataPoints(ReadDatasetParametersFromDataPointsRequest request);

        #endregion

        #endregion
    }
}
