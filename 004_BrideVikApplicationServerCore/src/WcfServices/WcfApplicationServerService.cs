/*
 * Combines endpoint access, notifications, presentation, registration, recipes and application
 * installation behind the single IApplicationServerService contract. It forwards every operation
 * unchanged to one of six inner service objects. The constructor creates those objects as the
 * concrete Wcf* classes, so each call runs that class's own checks, faults and result mapping
 * exactly as if it had been called directly. The facade adds no validation, locking or error
 * handling of its own. Because instancing is PerCall, all six inner objects are created again for
 * every incoming request.
 */
using System;
using System.ServiceModel;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Shared.Portable;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
	#region Using Directives

	#endregion

	/// <summary>
	/// PerCall runs the constructor once per request, Multiple allows concurrent calls, and
	/// UseSynchronizationContext=false keeps calls off any captured synchronization context.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class WcfApplicationServerService : IApplicationServerService
	{
		#region Fields

		/// <summary>
		/// Target of GetValues, GetDataTables and SetValues.
		/// </summary>
		private readonly IEndPointAccessService m_WcfEndPointAccessService;

        /// <summary>
        /// Target of GetPendingNotifications and ConfirmNotification.
        /// </summary>
        private readonly INotificationService m_NotificationService;

        /// <summary>
        /// Target of session registration, version, install date and presentation data requests.
        /// </summary>
        private readonly IPresentationService m_PresentationService;

        /// <summary>
        /// Target of the largest group: registration, identity confirmation, control password,
        /// client URI, language, push level and the liveness and interface-version queries.
        /// </summary>
        private readonly IRegistrationService m_RegistrationService;

        /// <summary>
        /// Target of every recipe folder and dataset operation.
        /// </summary>
        private readonly IRecipeService m_RecipeService;

		/// <summary>
		/// Typed by the installer interface although it is always created as
		/// WcfApplicationInstallerService.
		/// </summary>
		private readonly IApplicationInstallerService m_ApplicationInstallerService;

        #endregion



		#region Construction and Destruction

		/// <summary>
		/// The inner services are created here rather than passed in, so the implementations are
		/// fixed by this constructor; every field is readonly and assigned only here.
		/// </summary>
		public WcfApplicationServerService()
		{
            this.m_WcfEndPointAccessService = new WcfEndPointAccessService();
            this.m_NotificationService = new WcfNotificationService();
            this.m_PresentationService = new WcfPresentationService();
			this.m_RegistrationService = new WcfRegistrationService();
            this.m_RecipeService = new WcfRecipeService();
			this.m_ApplicationInstallerService = new WcfApplicationInstallerService();
		}

		#endregion



		#region Public Methods and Operators

        /// <summary>
        /// A null request is not checked here; the inner endpoint service turns it into a
        /// BadRequest fault.
        /// </summary>
        public StatusValue[] GetValues(GetValuesRequest request)
        {
            return this.m_WcfEndPointAccessService.GetValues(request);
        }

		public DataTableValue[] GetDataTables(GetDataTablesRequest request)
		{
		    return this.m_WcfEndPointAccessService.GetDataTables(request);
		}

		/// <summary>
		/// The result type comes straight from the inner service, including InvalidControlPassword
		/// when a PIN check fails there.
		/// </summary>
		public SetControlValuesResult SetValues(SetValuesRequest request)
        {
            return this.m_WcfEndPointAccessService.SetValues(request);
        }

		public AppNotification[] GetPendingNotifications(GetPropertyRequest request)
        {
            return this.m_NotificationService.GetPendingNotifications(request);
        }

		/// <summary>
		/// Void operations give callers no result value, so any failure can reach them only as an
		/// exception from the inner service.
		/// </summary>
		public void ConfirmNotification(ConfirmNotificationRequest request)
        {
            this.m_NotificationService.ConfirmNotification(request);
        }

        public RegisterUserSessionResult RegisterUserSession(RegisterUserSessionRequest request)
        {
            return this.m_PresentationService.RegisterUserSession(request);
        }

        /// <summary>
        /// Version and install date requests are passed to the presentation service unchanged.
        /// </summary>
        public string GetVersion(GetVersionRequest request)
        {
            return this.m_PresentationService.GetVersion(request);
        }

        public DateTime GetInstalledOn(GetInstalledOnRequest request)
        {
            return this.m_PresentationService.GetInstalledOn(request);
        }

        public PresentationData GetPresentationData(GetPresentationDataRequest request)
        {
            return this.m_PresentationService.GetPresentationData(request);
        }

        public RegistrationResult Register(RegisterRequest request)
        {
            return this.m_RegistrationService.Register(request);
        }

        public bool Unregister(UnregisterRequest request)
        {
            return this.m_RegistrationService.Unregister(request);
        }

        public void ConfirmNewUserIdentity(ConfirmNewUserIdentityRequest request)
        {
            this.m_RegistrationService.ConfirmNewUserIdentity(request);
        }

        /// <summary>
        /// The password change outcome is returned as the inner service's result type, without
        /// translation.
        /// </summary>
        public ChangeControlPasswordResultType ChangeControlPassword(ChangeControlPasswordRequest request)
        {
            return this.m_RegistrationService.ChangeControlPassword(request);

        }

        public void UpdateClientUri(UpdateClientUriRequest request)
        {
            this.m_RegistrationService.UpdateClientUri(request);
        }

        public void SetCurrentLanguage(SetCurrentLanguageRequest request)
        {
            this.m_RegistrationService.SetCurrentLanguage(request);
        }

        public string GetCurrentLanguage(GetPropertyRequest request)
        {
            return this.m_RegistrationService.GetCurrentLanguage(request);
        }

        public GetSupportedLanguagesResult GetSupportedLanguages(GetPropertyRequest request)
        {
            return this.m_RegistrationService.GetSupportedLanguages(request);
        }

        public void SetCurrentPushNotificationLevel(SetCurrentPushNotificationLevelRequest request)
        {
            this.m_RegistrationService.SetCurrentPushNotificationLevel(request);
        }

        public NotificationLevelType GetCurrentPushNotificationLevel(GetPropertyRequest request)
        {
            return this.m_RegistrationService.GetCurrentPushNotificationLevel(request);
        }

        /// <summary>
        /// Takes no request and forwards the call as is, like AppManagerInterfaceVersion below.
        /// </summary>
        public bool IsAlive()
        {
            return this.m_RegistrationService.IsAlive();
        }

        public string AppManagerInterfaceVersion()
        {
            return this.m_RegistrationService.AppManagerInterfaceVersion();
        }

        /// <summary>
        /// Recipe operations begin here, and each hands the request object to the recipe service
        /// unchanged.
        /// </summary>
        public GetAllFoldersResult GetAllFolders(GetAllFoldersRequest request)
        {
            return this.m_RecipeService.GetAllFolders(request);
        }

        public RecipeCreateResult CreateFolder(CreateFolderRequest request)
        {
            return this.m_RecipeService.CreateFolder(request);
        }

        public RecipeEditResult EditFolder(EditFolderRequest request)
        {
            return this.m_RecipeService.EditFolder(request);
        }

        public RecipeRemoveResult RemoveFolder(RemoveFolderRequest request)
        {
            return this.m_RecipeService.RemoveFolder(request);
        }

        public GetAllDatasetNamesResult GetAllDatasetNames(GetAllDatasetNamesRequest request)
        {
            return this.m_RecipeService.GetAllDatasetNames(request);
        }

        public RecipeDatasetInfosResult GetAllDatasetVersionInfos(GetAllDatasetVersionInfosRequest request)
        {
            return this.m_RecipeService.GetAllDatasetVersionInfos(request);
        }

        public RecipeDatasetInfosResult GetAllLatestDatasetVersionInfos(GetAllLatestDatasetVersionInfosRequest request)
        {
            return this.m_RecipeService.GetAllLatestDatasetVersionInfos(request);
        }

        public RecipeDatasetInfosResult GetAllDatasetInfos(GetAllDatasetInfosRequest request)
        {
            return this.m_RecipeService.GetAllDatasetInfos(request);
        }

        public RecipeCreateResult CreateOrSaveDataset(CreateOrSaveDatasetRequest request)
        {
            return this.m_RecipeService.CreateOrSaveDataset(request);
        }

        public RecipeRemoveResult RemoveDataset(RemoveDatasetRequest request)
        {
            return this.m_RecipeService.RemoveDataset(request);
        }

        public GetNextDatasetVersionResult GetNextDatasetVersion(GetNextVersionRequest request)
        {
            return this.m_RecipeService.GetNextDatasetVersion(request);
        }

        /// <summary>
        /// Adjusted-dataset, read and activate calls likewise return the recipe service's result
        /// objects directly.
        /// </summary>
        public HasAdjustedDatasetResult HasAdjustedDataset(HasAdjustedDatasetRequest request)
        {
            return this.m_RecipeService.HasAdjustedDataset(request);
        }

        public ReadDatasetResult ReadDataset(ReadDatasetRequest request)
        {
            return this.m_RecipeService.ReadDataset(request);
        }

        public ReadActiveDatasetResult ReadActiveDataset(ReadActiveDatasetRequest request)
        {
            return this.m_RecipeService.ReadActiveDataset(request);
        }

        public ActivateDatasetResult ActivateDataset(ActivateDatasetRequest request)
        {
            return this.m_RecipeService.ActivateDataset(request);
        }

        public ReadDatasetParametersFromDataPointsResult ReadDatasetParametersFromDataPoints(ReadDatasetParametersFromDataPointsRequest request)
        {
            return this.m_RecipeService.ReadDatasetParametersFromDataPoints(request);
        }

	    /// <summary>
	    /// Unauthorized and ControlForbidden come back as result values, while a null request still
	    /// raises a fault from the installer service.
	    /// </summary>
	    public GetInstalledApplicationsResult GetInstalledApplications(GetInstalledApplicationsRequest request)
	    {
            return this.m_ApplicationInstallerService.GetInstalledApplications(request);
	    }

	    public InstallApplicationResultType InstallApplication(InstallApplicationRequest request)
	    {
	        return this.m_ApplicationInstallerService.InstallApplication(request);
	    }

	    /// <summary>
	    /// ApplicationNotExists and Failed are also produced by the installer service, not here.
	    /// </summary>
	    public UpdateApplicationResultType UpdateApplication(UpdateApplicationRequest request)
	    {
	        return this.m_ApplicationInstallerService.UpdateApplication(request);
	    }

        #endregion
    }
}
