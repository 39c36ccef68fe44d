/*
 * Exposes recipe management over WCF: folders per recipe type, named datasets with numbered
 * versions inside those folders, and activation of a dataset. Every operation throws
 * ArgumentNullException for a null request. It then resolves the UserToken into an
 * ApplicationService and User through WcfServiceUtilities.GetAccessInfos, answers 403 if that
 * fails, and forwards the request fields to the matching async method of the application's
 * RecipeManager. Each async call is waited on with .Result, so the WCF thread blocks until the
 * recipe manager finishes, and a failing task surfaces as an AggregateException. The two writes
 * that record an author, CreateOrSaveDataset and ActivateDataset, pass a name built by
 * BuildFullyQualifiedUser from the token's user.
 */
using System;
using System.Net;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// One instance per call with concurrent calls allowed; since the class has no fields, parallel
    /// requests blocking on .Result share no state here.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall,
                                           ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
                                           UseSynchronizationContext = false)]
    public class WcfRecipeService : IRecipeService
    {
        /// <summary>
        /// Get all folders for a recipe type
        /// </summary>
        public GetAllFoldersResult GetAllFolders(GetAllFoldersRequest request)
        {
            // A null request is rejected with ArgumentNullException rather than a
            // DetailedWebFaultException, so this check sets no explicit HTTP status.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Both out values start unassigned and are only read after GetAccessInfos returns
            // true.
            ApplicationService appService;
            User accessUser;
            // A failed token lookup stops the call with 403 before the recipe manager is reached;
            // the same guard protects every operation below.
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // The second argument is passed as null, so folders are listed for RecipeTypeName
            // alone.
            return appService.EndPointAccessService.RecipeManager.GetAllFoldersAsync(
                        request.RecipeTypeName, null).Result;
        }

        public RecipeCreateResult CreateFolder(CreateFolderRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // The folder is created under RecipeTypeName with the given FolderName and
            // StorageTypeName; the same type and folder names later address it in EditFolder and
            // RemoveFolder.
            return appService.EndPointAccessService.RecipeManager.CreateFolderAsync(
                request.RecipeTypeName, request.FolderName, request.StorageTypeName).Result;
        }

        public RecipeEditResult EditFolder(EditFolderRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Only a new storage type name is supplied, so the folder keeps its existing name.
            return appService.EndPointAccessService.RecipeManager.EditFolderAsync(
                request.RecipeTypeName, request.FolderName, request.NewStorageTypeName).Result;
        }

        public RecipeRemoveResult RemoveFolder(RemoveFolderRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Removal is addressed by recipe type and folder name only, and the recipe manager
            // decides what happens to the datasets inside.
            return appService.EndPointAccessService.RecipeManager.RemoveFolderAsync(
                request.RecipeTypeName, request.FolderName).Result;
        }

        /// <summary>
        /// Get all names of the recipe datasets of a recipe folder
        /// </summary>
        public GetAllDatasetNamesResult GetAllDatasetNames(GetAllDatasetNamesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Only names come back; version details need GetAllDatasetVersionInfos or
            // GetAllLatestDatasetVersionInfos.
            return appService.EndPointAccessService.RecipeManager.GetAllDatasetNamesAsync(
                request.RecipeTypeName, request.FolderName).Result;
        }

        /// <summary>
        /// Get all versions of the recipe datasets of a dataset, including version = 0
        /// </summary>
        public RecipeDatasetInfosResult GetAllDatasetVersionInfos(GetAllDatasetVersionInfosRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // This query is narrowed to one dataset name, unlike the two folder-wide queries that
            // follow.
            return appService.EndPointAccessService.RecipeManager.GetAllDatasetVersionInfosAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName).Result;
        }

        /// <summary>
        /// Get the latest versions of the recipe datasets of a recipe folder, excluding version = 0
        /// </summary>
        public RecipeDatasetInfosResult GetAllLatestDatasetVersionInfos(GetAllLatestDatasetVersionInfosRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // No dataset name is passed, so the query spans the whole folder.
            return appService.EndPointAccessService.RecipeManager.GetAllLatestDatasetVersionInfosAsync(
                request.RecipeTypeName, request.FolderName).Result;
        }

        /// <summary>
        /// Get all the latest recipe datasets of a recipe folder, excluding version = 0
        /// </summary>
        public RecipeDatasetInfosResult GetAllDatasetInfos(GetAllDatasetInfosRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Takes the same arguments as GetAllLatestDatasetVersionInfos; the two differ only in
            // which recipe manager method answers.
            return appService.EndPointAccessService.RecipeManager.GetAllDatasetInfosAsync(
                request.RecipeTypeName, request.FolderName)
                             .Result;
        }

        public RecipeCreateResult CreateOrSaveDataset(CreateOrSaveDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Version and ShouldOverride are forwarded unchanged, so the recipe manager decides
            // whether an existing version is overwritten. The author string comes from the token's
            // user, not from any request field.
            return appService.EndPointAccessService.RecipeManager.CreateOrSaveDatasetAsync(
                                request.RecipeTypeName, request.FolderName, request.DatasetName, request.Version,
                                request.ShouldOverride, request.NewComment, request.NewDescription,
                                request.NewParameters, BuildFullyQualifiedUser(accessUser)).Result;
        }

        public RecipeRemoveResult RemoveDataset(RemoveDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // The dataset is removed by name with no version argument, so this call cannot target
            // a single version.
            return appService.EndPointAccessService.RecipeManager.RemoveDatasetAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName).Result;
        }

        public GetNextDatasetVersionResult GetNextDatasetVersion(GetNextVersionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Reports the next version number for the dataset, which the recipe manager computes
            // from the type, folder and dataset name.
            return appService.EndPointAccessService.RecipeManager.GetNextDatasetVersionAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName).Result;
        }

        public ReadDatasetResult ReadDataset(ReadDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // ReadStoredAdjustedDataset is forwarded as given; the same type, folder, dataset and
            // version can be checked beforehand with HasAdjustedDataset.
            return appService.EndPointAccessService.RecipeManager.ReadDatasetAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName,
                request.Version, request.ReadStoredAdjustedDataset).Result;
        }

        public HasAdjustedDatasetResult HasAdjustedDataset(HasAdjustedDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            return appService.EndPointAccessService.RecipeManager.HasAdjustedDatasetAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName, request.Version).Result;
        }

        public ReadActiveDatasetResult ReadActiveDataset(ReadActiveDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Only the recipe type is passed, so the active dataset is looked up per recipe type,
            // not per folder.
            return appService.EndPointAccessService.RecipeManager.ReadActiveDatasetAsync(request.RecipeTypeName).Result;
        }

        public ActivateDatasetResult ActivateDataset(ActivateDatasetRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Description, comment, version, mode and AdjustedParametersData come from the
            // request. The acting user is again built from the token, so the client cannot choose
            // it.
            return appService.EndPointAccessService.RecipeManager.ActivateDatasetAsync(
                request.RecipeTypeName, request.FolderName, request.DatasetName, request.DatasetDescription,
                request.Comment, request.Version, request.ActivateDatasetMode,
                BuildFullyQualifiedUser(accessUser), request.AdjustedParametersData).Result;
        }

        public ReadDatasetParametersFromDataPointsResult ReadDatasetParametersFromDataPoints(ReadDatasetParametersFromDataPointsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    HttpStatusCode.Forbidden);
            }

            // Keyed by recipe type alone; no folder, dataset or version is passed.
            return appService.EndPointAccessService.RecipeManager.ReadDatasetParametersFromDataPointsAsync(
                request.RecipeTypeName).Result;
        }

        /// <summary>
        /// Builds the author name recorded by CreateOrSaveDataset and ActivateDataset from the
        /// token user's device and user names. With both set, device "Panel1" and user "op" give
        /// "Panel1\op". An empty user name yields the device name alone, and an empty device name
        /// with a set user name yields just "op". When both are empty, the device name value is
        /// returned unchanged, which may be empty or null.
        /// </summary>
        private static string BuildFullyQualifiedUser(User user)
        {
            string userName = user.UserName;
            string deviceName = user.GatewayOperatorDeviceName;
            if (string.IsNullOrEmpty(userName))
            {
                return deviceName;
            }
            else if (string.IsNullOrEmpty(deviceName))
            {
                return userName;
            }

            // The device name comes first, separated by a single backslash; the doubled backslash
            // is only the C# escape.
            return deviceName + "\\" + userName;
        }
    }
}
