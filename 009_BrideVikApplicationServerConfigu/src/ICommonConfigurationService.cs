/*
 * Declares the WCF service contract through which a configuration client reads and changes an
 * application server. It covers installed applications and endpoint adapters, port and public
 * address, certificates, suspicious IP addresses, communication setups, gateway mode, network
 * adapter, login and licence, service account, and logs and traces. Each method is a separate
 * operation call, so a paired Get and Set give no atomic read-modify-write across calls.
 * Certificate renewal is split into separate start, result and cancel operations, so a client
 * triggers it and reads the outcome with a later call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.Interfaces;
using GatewayReachabilityViaMessagingServiceType = BrideVik.ApplicationServer.Interfaces.GatewayReachabilityViaMessagingServiceType;
using InstallApplicationResult = BrideVik.ApplicationServer.Interfaces.InstallApplicationResult;
using UpdateApplicationResultType = BrideVik.ApplicationServer.Interfaces.UpdateApplicationResultType;

namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    /// <summary>
    /// WCF exposes only members marked OperationContract, so a method added here without the
    /// attribute is not callable by clients.
    /// </summary>
    [ServiceContract]
    public interface ICommonConfigurationService
    {
        [OperationContract]
        InstalledApplicationInfo[] GetInstalledApplications();

        [OperationContract]
        DiagnosisApplicationErrorInfo[] GetDiagnsosisErrorsOfApplications();

        [OperationContract]
        int GetPort();

        [OperationContract]
        void SetPort(int newPort);

        [OperationContract]
        string GetManualPublicAddress();

        [OperationContract]
        void SetManualPublicAddress(string newValue);

        [OperationContract]
        ServerConnectivityState GetServerConnectivityState();

        [OperationContract]
        ServerAddressInfo GetServerAddressInfo();

        /// <summary>
        /// The sequence is enumerated when the reply is serialized, so any deferred query behind it
        /// runs before the message is sent.
        /// </summary>
        [OperationContract]
        IEnumerable<CommunicationSetupState> GetCommunicationSetupStates();

        /// <summary>
        /// The result is nullable, so callers check for null before using it as a port.
        /// </summary>
        [OperationContract]
        int? GetFreeTcpPort(string address);

        [OperationContract]
        UpnpRouter[] SearchUpnpRouters(int timeoutInSeconds, bool searchMultiple);

        [OperationContract]
        CertificateInfo GetCertificateInfo(CertificateType certificateType);

        [OperationContract]
        CertificateCreationSettingsData GetCertificateCreationSettings();

        [OperationContract]
        void SetCertificateCreationSettings(CertificateCreationSettingsData certificateCreationSettings);

        /// <summary>
        /// Returns nothing; the outcome of the renewal is read through
        /// GetCertificateRenewalResultType and the renewal can be stopped with
        /// CancelRenewCertificate.
        /// </summary>
        [OperationContract]
        void StartRenewCertificate();

        [OperationContract]
        CertificateRenewalResultType GetCertificateRenewalResultType();

        [OperationContract]
        void CancelRenewCertificate();

        /// <summary>
        /// Exposed apart from the list, so a client can compare it with a value it already holds
        /// before fetching GetSuspiciousIpAddresses.
        /// </summary>
        [OperationContract]
        DateTime GetSuspiciousIpAddressesLastModifiedOn();

        [OperationContract]
        IEnumerable<ConfigurationSuspiciousIpAddress> GetSuspiciousIpAddresses();

        [OperationContract]
        void ClearSuspiciousIpAddress(string address);

        /// <summary>
        /// The operation name on the wire is this method name as spelled, so it must stay unchanged
        /// for clients built against it.
        /// </summary>
        [OperationContract]
        ExcecuteCommunicationSetupActionResult ExcecuteCommunicationSetups(IEnumerable<CommunicationSetupType> setups, CommunicationSetupActionType action);

        [OperationContract]
        bool AreCommunicationSetupsExecuted();

        [OperationContract]
        string GetUniqueApplicationName(string baseName);

        /// <summary>
        /// The second parameter is named uniqueApplicationName, matching the result of
        /// GetUniqueApplicationName, which takes a base name.
        /// </summary>
        [OperationContract]
        InstallApplicationResult InstallApplication(string applicationPackageFile, string uniqueApplicationName);

        /// <summary>
        /// Applications are identified here by their GUID passed as a string, not as a Guid value.
        /// </summary>
        [OperationContract]
        UpdateApplicationResultType UpdateApplication(string applicationGuid, string applicationPackageFile);

        [OperationContract]
        bool UninstallApplication(string applicationGuid);

        [OperationContract]
        InstallEndPointAdapterResult InstallEndPointAdapter(string endPointAdapterPackageFile);

        [OperationContract]
        bool UninstallEndPointAdapter(string adapterDirectory);

        [OperationContract]
        string GetAdaptersDirectory();

        [OperationContract]
        GatewayOperationMode GetGatewayOperationMode();

        [OperationContract]
        void SetGatewayOperationMode(GatewayOperationMode serverOperationMode);

        /// <summary>
        /// The parameter is nullable, so null is an accepted argument alongside a concrete adapter
        /// GUID.
        /// </summary>
        [OperationContract]
        void SetNetworkAdapter(Guid? networkAdapterGuid);

        [OperationContract]
        NetworkAdapterInfo GetNetworkAdapter();

        [OperationContract]
        bool GetIsAutoStartedOnStartup();

        [OperationContract]
        void SetIsAutoStartedOnStartup(bool newValue);

        /// <summary>
        /// The three login setters return nothing; the resulting state is read afterwards through
        /// GetServerLoginState.
        /// </summary>
        [OperationContract]
        void SetOnlineServerLogin(string serverName, string password, bool forceOverride);

        [OperationContract]
        void SetOfflineServerLogin(string licenseKey, string serverName);
        
        [OperationContract]
        void SetHardwareboundLicenseServerLogin(string licenseKey, string signature, string serverName);

        [OperationContract]
        string GetHardwareId();

        [OperationContract]
        ServerLoginState GetServerLoginState();

        [OperationContract]
        string GetOfflineLicenseKey();

        /// <summary>
        /// The name states that the result may be null, so callers must check it before reading
        /// licence details.
        /// </summary>
        [OperationContract]
        HardwareLicenseInfo GetHardwareLicenseInfoOrNull();

        [OperationContract]
        string GetServerId();

        [OperationContract]
        bool GetIsOfflineServerLogin();

        [OperationContract]
        bool GetIsHardwareBoundLicense();

        [OperationContract]
        ServerIdentityPublisherState GetServerIdentityPublisherState();
        
        [OperationContract]
        ServerLicenseInfo GetServerLicenseInfo();

        [OperationContract]
        int GetAllUsersCount();

        [OperationContract]
        ServerLicenseState GetServerLicenseState();

        [OperationContract]
        string GetServerName();

        [OperationContract]
        string GetServerPassword();

        [OperationContract]
        ApplicationAccessListenerState GetApplicationAccessListenerState();

        [OperationContract]
        CommunicationSetupsState GetCommunicationSetupsState();

        /// <summary>
        /// Categories are passed as raw integers and lastId is nullable, so the call is valid
        /// without a previous id; GetLatestTraceId gives the newest id as a non-nullable long.
        /// </summary>
        [OperationContract]
        AppTraceEntryList GetLatestTraces(int[] categories, int maxCount, long? lastId);

        [OperationContract]
        IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long? lastId);

        [OperationContract]
        long GetLatestTraceId();

        [OperationContract]
        bool IsRestartRequired();

        [OperationContract]
        ServiceAccountSettings GetServiceAccountSettings();

        [OperationContract]
        bool IsRemoteInstallGranted();

        [OperationContract]
        void SetIsRemoteInstallGranted(bool isGranted);

        [OperationContract]
        ServiceAccountSettings GetRunningServiceAccount();

        [OperationContract]
        bool SetServiceAccountSettings(ServiceAccountSettings newSettings);

        [OperationContract]
        string GetLogsDirectory();

        /// <summary>
        /// Nullable on both the getter and the setter, so null is a value that can be stored and
        /// read back.
        /// </summary>
        [OperationContract]
        int? GetMaxLogHistoryInMonths();

        [OperationContract]
        void SetMaxLogHistoryInMonths(int? newValue);

        [OperationContract]
        CheckLoginDataResultType CheckLoginData(string fulllyQualifiedGatewayName, string password);

        [OperationContract]
        GatewayReachabilityViaMessagingServiceType GetGatewayReachabilityViaMessagingService();

        [OperationContract]
        bool IsDirectInternetReachableViaOnlineService();

        [OperationContract]
        string GetMessagingServiceUrl();

        [OperationContract]
        string GetOnlineServiceApiUrl();

        [OperationContract]
        bool IsOnlineServiceApiReachable();

        /// <summary>
        /// A single timestamp over server data, offered as an operation of its own next to the
        /// specific getters.
        /// </summary>
        [OperationContract]
        DateTime GetDataModifiedOn();

        [OperationContract]
        void CreateDiagnosisReports();
    }
}
