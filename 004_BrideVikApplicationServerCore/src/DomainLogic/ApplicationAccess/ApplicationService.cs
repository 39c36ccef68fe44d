/*
 * Builds and owns the per-application service graph: it checks its inputs, loads application info,
 * access control, global scripts and messages from the config directory, and keeps install
 * metadata in an XML settings file under the data directory. Construction order matters because
 * later services use earlier ones. Registration feeds presentation, presentation data and
 * registration devices feed endpoint access, and endpoint access supplies the push notification
 * context and log event notifier for the dispatcher and listener. One diagnosis access instance is
 * shared by these services and queried by the diagnosis methods. Dispose tears the services down
 * and traces the elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeepEqual.Syntax;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.AppUpgraders;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.EndPointAdapter;
using BrideVik.Settings;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    public sealed class ApplicationService : IDisposable
    {
        private readonly string m_AppConfigDirectory;
        private readonly string m_AppDataDirectory;
        private readonly EndPointAccessService m_EndPointAccessService;
        private readonly RegistrationService m_RegistrationService;
        private readonly PresentationService m_PresentationService;
        /// <summary>
        /// Settings persisted to AppSettings.xml in the data directory; the install and name
        /// properties read it on every access instead of caching, and it is also handed to the
        /// endpoint access service.
        /// </summary>
        private readonly SettingsManager m_ApplicationSettingsManager;
        private readonly PushNotificationDispatcher m_PushNotificationDispatcher;
        private readonly PushNotificationListener m_PushNotificationListener;
        /// <summary>
        /// Created once in the constructor and passed to registration, endpoint access and the push
        /// dispatcher, so the diagnosis methods below see what all of them report.
        /// </summary>
        private readonly IDiagnosisAccess m_DiagnosisAccess;

        #region public properties

        public Guid ApplicationGuid { get; }

        /// <summary>
        /// Computed once in the constructor; ApplicationGuid never changes after construction, so
        /// the string stays in step.
        /// </summary>
        public string ApplicationGuidAsString { get;  }

        internal PushNotificationDispatcher PushNotificationDispatcher => m_PushNotificationDispatcher;

        public ApplicationInfoData ApplicationInfo { get; }

        public string AppDataDirectory => m_AppDataDirectory;

        public string AppConfigDirectory => m_AppConfigDirectory;

        public IDiagnosisAccess DiagnosisAccess => m_DiagnosisAccess;

        /// <summary>
        /// Read from settings on each call; the constructor only writes it when a non-empty name is
        /// supplied, otherwise the value already stored in the settings file is used.
        /// </summary>
        public string UniqueApplicationName => m_ApplicationSettingsManager.GetSettingObject<string>(ApplicationSettings.General.UniqueApplicationName).Value;

        public DateTime InstalledOn
        {
            get => m_ApplicationSettingsManager.GetSettingValue<DateTime>(ApplicationSettings.General.InstalledOn);
            // Each assignment writes and saves the settings file at once, so the constructor saves
            // once per property it sets.
            private set
            {
                m_ApplicationSettingsManager.SetSettingValue(ApplicationSettings.General.InstalledOn, value);
                m_ApplicationSettingsManager.Save();
            }
        }

        public DateTime FirstVersionInstalledOn
        {
            get => m_ApplicationSettingsManager.GetSettingValue<DateTime>(ApplicationSettings.General.FirstVersionInstalledOn);
            private set
            {
                m_ApplicationSettingsManager.SetSettingValue(ApplicationSettings.General.FirstVersionInstalledOn, value);
                m_ApplicationSettingsManager.Save();
            }
        }
        
        public string InstalledBy
        {
            get => m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.General.InstalledBy);
            private set
            {
                m_ApplicationSettingsManager.SetSettingValue(ApplicationSettings.General.InstalledBy, value);
                m_ApplicationSettingsManager.Save();
            }
        }

        public RegistrationService RegistrationService => m_RegistrationService;

        public EndPointAccessService EndPointAccessService => m_EndPointAccessService;


        public PresentationService PresentationService => m_PresentationService;
        #endregion

        /// <summary>
        /// The four reference arguments are required and throw ArgumentNullException; installedBy
        /// and uniqueApplicationName may be null. When installedOn is null the stored install
        /// metadata is left untouched, and isFirstVersion has no effect.
        /// </summary>
        public ApplicationService(string appConfigDirectory, string appDataDirectory, EndPointAdapterService endPointAdapterService, Guid applicationRuntimeGuid, IApplicationServiceContext applicationServiceContext, DateTime? installedOn = null, string installedBy = null, string uniqueApplicationName = null, bool isFirstVersion = false)
        {
            if (appConfigDirectory == null)
            {
                throw new ArgumentNullException(nameof(appConfigDirectory));
            }

            if (appDataDirectory == null)
            {
                throw new ArgumentNullException(nameof(appDataDirectory));
            }

            if (endPointAdapterService == null)
            {
                throw new ArgumentNullException(nameof(endPointAdapterService));
            }

            if (applicationServiceContext == null)
            {
                throw new ArgumentNullException(nameof(applicationServiceContext));
            }

            m_AppConfigDirectory = appConfigDirectory;
            m_AppDataDirectory = appDataDirectory;
            ApplicationGuid = applicationRuntimeGuid;
            ApplicationGuidAsString = applicationRuntimeGuid.ToString();
            m_DiagnosisAccess = new DiagnosisAccess();

            // Nothing is forced to disk here; changes reach the file only through the explicit
            // Save calls in the constructor and property setters.
            m_ApplicationSettingsManager = new SettingsManager(Path.Combine(m_AppDataDirectory, "AppSettings.xml"), context: null, forceSaveToDisk: false);

            // Roles, scripts and application info are loaded before any service exists because
            // several services below are built from them.
            ApplicationInfo = PackageDataFilePersistence.GetApplicationInfoDataFromFile(m_AppConfigDirectory);
            AccessControlData accessControlData = PackageDataFilePersistence.GetAccessControlDataFromFile(appConfigDirectory);
            GlobalScriptsData globalScriptsData = PackageDataFilePersistence.GetGlobalScriptsDataFromFile(appConfigDirectory);
            
            // This must run before the services are created, because UniqueApplicationName is read
            // back from settings and passed to registration, endpoint access and the dispatcher.
            if (!string.IsNullOrEmpty(uniqueApplicationName))
            {
                m_ApplicationSettingsManager.SetSettingValue(ApplicationSettings.General.UniqueApplicationName, uniqueApplicationName);
                m_ApplicationSettingsManager.Save();
            }

            // Example: installedOn given with isFirstVersion false updates InstalledOn and
            // InstalledBy, while FirstVersionInstalledOn keeps whatever value it already had.
            if (installedOn.HasValue)
            {
                InstalledOn = installedOn.Value;
                InstalledBy = installedBy;
                if (isFirstVersion)
                {
                    FirstVersionInstalledOn = installedOn.Value;
                }
            }

            // Only roles not marked runtime-disabled are passed, and only by name.
            m_RegistrationService = new RegistrationService(m_AppDataDirectory, applicationServiceContext, UniqueApplicationName, 
                                                            ApplicationGuid.ToString(), ApplicationInfo.ApplicationId, 
                                                            accessControlData.Roles.Where(a => !a.IsRuntimeDisabled).Select(a => a.Name), 
                                                            m_DiagnosisAccess);
                                                            
            Version appVersion = new Version(0, 0, 0, 0);
            if (!string.IsNullOrEmpty(ApplicationInfo.ApplicationVersion))
            {
                appVersion = Version.Parse(ApplicationInfo.ApplicationVersion);
            }
            // InstalledOn is read after the optional update above, so the presentation service
            // sees the new install date.
            m_PresentationService = new PresentationService(m_AppConfigDirectory, InstalledOn, appVersion, accessControlData, globalScriptsData, RegistrationService);

            // The access control upgrade needs the presentation data, so it can only run once the
            // presentation service exists; messages are upgraded before endpoint access receives
            // them.
            AccessControlDataUpgrader.Upgrade(accessControlData, m_PresentationService.PresentationData);
            MessagesData messagesData = PackageDataFilePersistence.GetMessagesDataFromFile(m_AppConfigDirectory);
            MessagesDataUpgrader.Upgrade(messagesData);
            // Endpoint access has to exist before the dispatcher, which takes its
            // PushNotificationContext.
            m_EndPointAccessService = new EndPointAccessService(m_AppConfigDirectory, m_AppDataDirectory, 
                                                                endPointAdapterService, m_ApplicationSettingsManager,
                                                                applicationServiceContext.GatewayOperationModeSettingValue, messagesData,
                                                                m_RegistrationService.OperatorDevices, m_PresentationService.PresentationData, 
                                                                globalScriptsData,
                                                                applicationServiceContext.GetFullyQulifiedGatewayName(), 
                                                                UniqueApplicationName, applicationServiceContext.TextService,
                                                                accessControlData.AccessProtectedObjects, m_DiagnosisAccess);

            m_PushNotificationDispatcher = new PushNotificationDispatcher(UniqueApplicationName, ApplicationGuid.ToString(), 
                                                                          m_PresentationService.PresentationData.LanguageTexts,
                                                                          RegistrationService, applicationServiceContext, 
                                                                          m_EndPointAccessService.PushNotificationContext,
                                                                          applicationServiceContext.TextService, m_DiagnosisAccess);


            // Created last, because it links the finished dispatcher to the endpoint access log
            // message notifier.
            m_PushNotificationListener = new PushNotificationListener(m_PushNotificationDispatcher, m_EndPointAccessService.LogMessageEventNotifier);
        }

        #region IDisposable support 
        /// <summary>
        /// Reads the unique name from settings for the trace lines. Endpoint access is disposed
        /// first, then listener, dispatcher, presentation and registration. The time is the tick
        /// difference in milliseconds.
        /// </summary>
        public void Dispose()
        {
            AppTracer.WriteLine($"Disposing ApplicationService of {UniqueApplicationName}-------");
            long id = SharedUtilities.GetTickCount64();
            
            m_EndPointAccessService?.Dispose();
            m_PushNotificationListener?.Dispose();
            m_PushNotificationDispatcher?.Dispose();
            m_PresentationService?.Dispose();
            m_RegistrationService?.Dispose();
            AppTracer.WriteLine($"Disposing ApplicationService of {UniqueApplicationName} took {SharedUtilities.GetTickCount64() - id} ms!!!");
        }
        #endregion

        #region diagnosis-related methods

        /// <summary>
        /// Delegates to the helper with the shared diagnosis access; statusPropertiesOnly is passed
        /// through unchanged.
        /// </summary>
        public ServiceDiagnosisData[] GetServiceDiagnosisDatas(string[] requestedServices, bool statusPropertiesOnly)
        {
            return DiagnosisAccessHelper.GetServiceDiagnosisDatas(m_DiagnosisAccess, requestedServices, statusPropertiesOnly);
        }


        public void ClearDiagnosisData(DiagnosisObjectType diagnosisObjectType, string diagnosisObjectName)
        {
            DiagnosisAccessHelper.ClearDiagnosisData(m_DiagnosisAccess, diagnosisObjectType, diagnosisObjectName);
        }

        public void ResetActiveDiagnosisErrors()
        {
            m_DiagnosisAccess?.ErrorLogItemManager.ConfirmActiveErrors();
        }

        public IEnumerable<DiagnosisErrorLogItemData> GetActiveDiagnosisErrors()
        {
            // ToArray evaluates the query now, so callers get a snapshot rather than a lazy view
            // over the error log manager.
            return m_DiagnosisAccess.ErrorLogItemManager.GetActiveErrorLogItems().Select(ToDiagnosisErrorLogItemData).ToArray();
        }

        /// <summary>
        /// idsLargerThan goes straight to the manager, and null is passed as-is; the result is
        /// materialized like the active list.
        /// </summary>
        public IEnumerable<DiagnosisErrorLogItemData> GetArchivedDiagnosisErrors(long? idsLargerThan = null)
        {
            return m_DiagnosisAccess.ErrorLogItemManager.GetArchivedErrorLogItems(idsLargerThan).Select(ToDiagnosisErrorLogItemData).ToArray();
        }

        /// <summary>
        /// Copies each field one to one, except ObjectType, which is cast from its enum to int for
        /// the transport object.
        /// </summary>
        private static DiagnosisErrorLogItemData ToDiagnosisErrorLogItemData(DiagnosisErrorLogItem logItem)
        {
            return new DiagnosisErrorLogItemData()
                   {
                       Id = logItem.Id,
                       ObjectType = (int)logItem.ObjectType,
                       ObjectName = logItem.ObjectName,
                       ErrorPropertyId = logItem.ErrorPropertyId,
                       DetailedErrorText = logItem.DetailedErrorText,
                       OccurredOn = logItem.OccurredOn,
                       ConfirmedOn = logItem.ConfirmedOn,
                   };
        }

        #endregion

    }

}
