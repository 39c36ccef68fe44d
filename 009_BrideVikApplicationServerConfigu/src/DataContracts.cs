using System;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    /// <summary>
    /// User record sent across the configuration service. DataContractSerializer only carries
    /// members marked [DataMember], so a new property without the attribute never reaches the
    /// client.
    /// </summary>
    [DataContract]
    public class ConfigurationUser
    {
        [DataMember]
        public int UserId { get; set; }
        
        [DataMember]
        public string UserName { get; set; }
        
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public UserManagementMode UserManagementMode { get; set; }

        [DataMember]
        public DeviceNotificationType DeviceNotificationType { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string ControlPin { get; set; }

        /// <summary>
        /// Nullable, so readers must handle a missing value. CreatedOn below is not nullable and
        /// arrives as DateTime.MinValue if the sender never set it.
        /// </summary>
        [DataMember]
        public DateTime? LastAccessedOn { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public string RoleName { get; set; }

		[DataMember]
		public string PushNotificationUri { get; set; }

        [DataMember]
        public string PushServerName { get; set; }

        [DataMember]
        public NotificationLevelType PushNotificationLevel { get; set; }
    }

    /// <summary>
    /// BadCallsCount and IsBlocked travel as independent fields; nothing in this contract ties the
    /// flag to the count.
    /// </summary>
    [DataContract]
    public class ConfigurationSuspiciousIpAddress
    {
        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public int BadCallsCount { get; set; }

        [DataMember]
        public DateTime LastAccessedOn { get; set; }

        [DataMember]
        public bool IsBlocked { get; set; }
    }

    /// <summary>
    /// Reference members such as Parameters and PackageDescription stay null unless the sender
    /// fills them, so readers must expect null arrays.
    /// </summary>
    [DataContract]
	public class ConfigurationEndPoint
    {
		[DataMember]
		public string Name { get; set; }
		
        [DataMember]
		public string Address { get; set; }
		
        [DataMember]
		public NamedParameterData[] Parameters { get; set; }
		
        [DataMember]
		public bool IsAdapterInstalled { get; set; }

        [DataMember]
        public EndPointAdapterPackageDescriptionData PackageDescription { get; set; }
    }

    /// <summary>
    /// RecordingDataPointId matches the recordingDataPointId parameter of
    /// GetRecordingDataPointValues.
    /// </summary>
    [DataContract]
    public class ConfigurationRecordingDataPoint
    {
        [DataMember]
        public string EndPointName { get; set; }

        [DataMember]
        public string DataPointName { get; set; }

        [DataMember]
        public string RecordingDataPointId { get; set; }

        /// <summary>
        /// Not a data member, so it is never serialized. Data point "Level" on end point "Tank1"
        /// gives "Level (Tank1)". A null name interpolates as empty, giving "Level ()".
        /// </summary>
        public override string ToString()
        {
            return $"{DataPointName} ({EndPointName})";
        }
    }

    /// <summary>
    /// One recorded sample: a timestamp paired with a numeric value.
    /// </summary>
    [DataContract]
    public class ConfigurationRecordingValue
    {
        [DataMember]
        public DateTime TimeStampUtc { get; set; }

        [DataMember]
        public double Value { get; set; }
    }

    /// <summary>
    /// Both members are nullable, so an empty recording may arrive with no start time and a null
    /// Values array.
    /// </summary>
    [DataContract]
    public class ConfigurationRecordingData
    {
        [DataMember]
        public DateTime? StartedOnUtc { get; set; }

        [DataMember]
        public ConfigurationRecordingValue[] Values { get; set; }
    }

    [DataContract]
    public class MessageEmailRecipientData
    {
        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string UserRole { get; set; }
    }

    /// <summary>
    /// SmtpPort is an unconstrained int here, while TCP ports run 1 to 65535. Any range check has
    /// to happen where the settings are used.
    /// </summary>
    [DataContract]
    public class MessageEmailsSettingsData
    {
        [DataMember]
        public string SmtpHost { get; set; }

        [DataMember]
        public int SmtpPort { get; set; }

        [DataMember]
        public bool SmtpIsSslEnabled { get; set; }

        [DataMember]
        public string SmtpUserName { get; set; }

        [DataMember]
        public string SmtpPassword { get; set; }

        [DataMember]
        public string SenderEmailAddress { get; set; }

        [DataMember]
        public string EmailSubject { get; set; }

        [DataMember]
        public string MessageLanguageId { get; set; }

        /// <summary>
        /// Each recipient carries its own address and role, so one role may list several addresses.
        /// </summary>
        [DataMember]
        public MessageEmailRecipientData[] EmailRecipients { get; set; }
    }

    /// <summary>
    /// Unlike RecordingCsvCultureSettingsData, this variant also carries a LanguageId alongside the
    /// flag.
    /// </summary>
    [DataContract]
    public class MessageCsvCultureSettingsData
    {
        [DataMember]
        public string LanguageId { get; set; }

        [DataMember]
        public bool IsLocalCultureEnabled { get; set; }
    }

    [DataContract]
    public class RecordingCsvCultureSettingsData
    {
        [DataMember]
        public bool IsLocalCultureEnabled { get; set; }
    }

    [DataContract]
    public class EndPointDiagnosisData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public GeneralDiagnosisPropertyData[] Properties { get; set; }
    }

    [DataContract]
    public class OperatorDeviceDiagnosisData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public GeneralDiagnosisPropertyData[] Properties { get; set; }
    }

    /// <summary>
    /// Children makes this a tree. DataContractSerializer with default settings rejects an object
    /// graph that contains cycles, so a node must never appear among its own descendants.
    /// </summary>
    [DataContract]
    public class ServiceDiagnosisData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int ConfiguredFeatures { get; set; }

        [DataMember]
        public GeneralDiagnosisPropertyData[] Properties { get; set; }

        [DataMember]
        public ServiceDiagnosisData[] Children { get; set; }
    }

    /// <summary>
    /// Value travels as a string, with the full type name sent alongside so the receiver can
    /// interpret it.
    /// </summary>
    [DataContract]
    public class GeneralDiagnosisPropertyData
    {
        [DataMember]
        public DateTime ModifiedOn { get; set; }

        [DataMember]
        public int PropertyId { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string FulllValueTypeName { get; set; }
    }

    /// <summary>
    /// Id is a long and can be passed back as idsLargerThan to GetArchivedDiagnosisErrorLogItems,
    /// so only later entries are fetched.
    /// </summary>
    [DataContract]
    public class DiagnosisErrorLogItemData
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int ObjectType { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public int ErrorPropertyId { get; set; }

        [DataMember]
        public DateTime OccurredOn { get; set; }

        /// <summary>
        /// Nullable, so an item can arrive without a confirmation time.
        /// </summary>
        [DataMember]
        public DateTime? ConfirmedOn { get; set; }

        [DataMember]
        public string DetailedErrorText { get; set; }
    }

    [DataContract]
    public class InstallEndPointAdapterResult
    {
        [DataMember]
        public InstallEndPointAdapterResultType ResultType { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Directory { get; set; }

        [DataMember]
        public string NewDisplayName { get; set; }

        /// <summary>
        /// DataContractSerializer does not run constructors when it deserializes, so defaults set
        /// in a constructor never apply to received instances.
        /// </summary>
        public InstallEndPointAdapterResult()
        {
        }

        /// <summary>
        /// Every argument except the result type defaults to null, so a failure can be reported
        /// with just its type.
        /// </summary>
        public InstallEndPointAdapterResult(InstallEndPointAdapterResultType resultType, string displayName = null, string directory = null, string newDisplayName = null)
        {
            ResultType = resultType;
            DisplayName = displayName;
            Directory = directory;
            NewDisplayName = newDisplayName;
        }

        /// <summary>
        /// Static rather than an instance member, so it can be called on a null reference. A null
        /// result counts as failure. Only Succeeded returns true, and every other result type
        /// returns false.
        /// </summary>
        public static bool IsSucceeded(InstallEndPointAdapterResult result)
        {
            if (result == null)
            {
                return false;
            }

            if (result.ResultType != InstallEndPointAdapterResultType.Succeeded)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// ResultText and IsSucceeded are set independently, so text may be present on either outcome.
    /// </summary>
    [DataContract]
    public class OperationResult
    {
        [DataMember]
        public string ResultText { get; set; }

        [DataMember]
        public bool IsSucceeded { get; set; }
    }

    [DataContract]
    public class ServerLicenseInfo
    {
        [DataMember]
        public DateTime LastUpdatedOn { get; set; }

        [DataMember]
        public LicenseUsageType LicenseUsageType { get; set; }

        [DataMember]
        public LicenseFeatureType LicenseFeatureType { get; set; }

        [DataMember]
        public int MaxUsersCount { get; set; }

        [DataMember]
        public int MaxApplicationsCount { get; set; }

        [DataMember]
        public string LicenseName { get; set; }

        /// <summary>
        /// The expiry dates are nullable, and readers must handle null. CreatedOn and LastUpdatedOn
        /// are not nullable and default to DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? ServiceExpiresOn { get; set; }

        [DataMember]
        public LicensePeriodUsageType PeriodUsageType { get; set; }

        [DataMember]
        public DateTime? SoftwareUpdateSupportExpiresOn { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public string FullyQualifiedGatewayName { get; set; }

        [DataMember]
        public bool IsHardwareBound { get; set; }
    }

    [DataContract]
    public class StartRegistrationProcessResult
    {
        /// <summary>
        /// Returned by StartRegistrationProcess. Carried as a string, so any leading zeros are
        /// kept.
        /// </summary>
        [DataMember]
        public string GeneratedPin { get; set; }
    }

    /// <summary>
    /// Communication setup state
    /// </summary>
    public enum CommunicationSetupsState
    {
        /// <summary>
        /// Setup is present
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// Setup is not present
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Setup is being installed currently
        /// </summary>
        Installing = 2,
    }

    /// <summary>
    /// Communication setup type
    /// </summary>
    public enum CommunicationSetupType
    {
        /// <summary>
        /// Certificate operations
        /// </summary>
        Certificate = 0,

        /// <summary>
        /// HTTP namespace reservation operations
        /// </summary>
        HttpNamespaceReservation = 1,

        /// <summary>
        /// HTTPS certificate binding operations
        /// </summary>
        HttpsCertificateBinding = 2,

        /// <summary>
        /// Firewall port exceltion operations
        /// </summary>
        PortFirewallException = 3,

        /// <summary>
        /// Port forwarding operations
        /// </summary>
        PortForwarding = 4,
    }

    /// <summary>
    /// Communication setup actions
    /// </summary>
    public enum CommunicationSetupActionType
    {
        /// <summary>
        /// Install
        /// </summary>
        Install = 0,

        /// <summary>
        /// Uninstall
        /// </summary>
        Uninstall = 1,
    }

    /// <summary>
    /// Application access listener state
    /// </summary>
    public enum ApplicationAccessListenerState
    {
        /// <summary>
        /// Listeners are not started
        /// </summary>
        NotStarted = 0,

        /// <summary>
        /// Listeners are starting
        /// </summary>
        Starting = 1,

        /// <summary>
        /// Listeners started
        /// </summary>
        Started = 2,

        /// <summary>
        /// Error with port SSL certificate
        /// </summary>
        PortCertificateError = 3,

        /// <summary>
        /// Relay service name does not exist
        /// </summary>
        RelayServerNameMissing = 4,

        /// <summary>
        /// Relay service name login failed
        /// </summary>
        RelayServerNameLoginFailed = 5,

        /// <summary>
        /// Relay service is not supported
        /// </summary>
        RelayNotSupported = 6,

        /// <summary>
        /// Relay service is not activated yet
        /// </summary>
        RelayInActivation = 7,

        /// <summary>
        /// Relay key is missing
        /// </summary>
        RelayKeyMissing = 8,

        /// <summary>
        /// Unknown error
        /// </summary>
        UnknownError = 9,

        /// <summary>
        /// Error with relay bus creation
        /// </summary>
        RelayBusCreationFailed = 10
    }

    /// <summary>
    /// UPNP router information
    /// </summary>
    [DataContract]
    public class UpnpRouter
    {
        /// <summary>
        /// Host IP address
        /// </summary>
        [DataMember]
        public string HostIpAddress { get; set; }

        /// <summary>
        /// Local IP address
        /// </summary>
        [DataMember]
        public string LocalIpAddress { get; set; }

        /// <summary>
        /// Port forwardings
        /// </summary>
        [DataMember]
        public UpnpPortForwarding[] PortForwardings { get; set; }
    }

    /// <summary>
    /// UPNP port forwarding
    /// </summary>
    [DataContract]
    public class UpnpPortForwarding
    {
        /// <summary>
        /// Protocol
        /// </summary>
        [DataMember]
        public string Protocol { get; set; }

        /// <summary>
        /// Related public IP address
        /// </summary>
        [DataMember]
        public string PublicIpAddress { get; set; }

        /// <summary>
        /// Public port
        /// </summary>
        [DataMember]
        public int PublicPort { get; set; }

        /// <summary>
        /// Private IP address
        /// </summary>
        [DataMember]
        public string PrivateIpAddress { get; set; }

        /// <summary>
        /// Private port
        /// </summary>
        [DataMember]
        public int PrivatePort { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Timestamp when expires (null if never expires)
        /// </summary>
        [DataMember]
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Lifetime in seconds
        /// </summary>
        [DataMember]
        public int Lifetime { get; set; }
    }

    /// <summary>
    /// Result of excecuting a communication setup action
    /// </summary>
    [DataContract]
    public class ExcecuteCommunicationSetupActionResult
    {
        /// <summary>
        /// Indicates if command was successfully excecuted
        /// </summary>
        [DataMember]
        public bool Succeeded { get; set; }

        /// <summary>
        /// Optional: Additinal information about the error
        /// </summary>
        [DataMember]
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// Communication setup state object
    /// </summary>
    [DataContract]
    public class CommunicationSetupState
    {
        /// <summary>
        /// Setup type
        /// </summary>
        [DataMember]
        public CommunicationSetupType SetupType { get; set; }

        /// <summary>
        /// Indicates whether setup is installed
        /// </summary>
        [DataMember]
        public bool IsInstalled { get; set; }

        /// <summary>
        /// Indicates whether setup is being installed currently
        /// </summary>
        [DataMember]
        public bool IsInstalling { get; set; }

        /// <summary>
        /// Indicates whether repairing is possible automatically
        /// </summary>
        [DataMember]
        public bool CanRepairAutomatically { get; set; }

        /// <summary>
        /// Setup state code
        /// </summary>
        [DataMember]
        public int State { get; set; }

        /// <summary>
        /// Optional: Additional information about the setup state code
        /// </summary>
        [DataMember]
        public string RepairDescription { get; set; }
    }

    /// <summary>
    /// Network adapter information
    /// </summary>
    [DataContract]
    public class NetworkAdapterInfo
    {
        /// <summary>
        /// Adapter Guid
        /// </summary>
        [DataMember]
        public Guid AdapterGuid { get; set; }

        /// <summary>
        /// Display name
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Adapter description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Indicates whether adapter is active
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Certificate info
    /// </summary>
    [DataContract]
    public class CertificateInfo
    {
        /// <summary>
        /// Location
        /// </summary>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Subject
        /// </summary>
        [DataMember]
        public string Subject { get; set; }

        /// <summary>
        /// Issuer
        /// </summary>
        [DataMember]
        public string Issuer { get; set; }

        /// <summary>
        /// Validity UTC timestamp from
        /// </summary>
        [DataMember]
        public DateTime ValidFromUtc { get; set; }

        /// <summary>
        /// Validity UTC timestamp to
        /// </summary>
        [DataMember]
        public DateTime ValidToUtc { get; set; }

        /// <summary>
        /// Thumbprint
        /// </summary>
        [DataMember]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Signature algorithm
        /// </summary>
        [DataMember]
        public string Algorithm { get; set; }

        /// <summary>
        /// Key length
        /// </summary>
        [DataMember]
        public int KeyLength { get; set; }
    }

    /// <summary>
    /// Certificate type
    /// </summary>
	public enum CertificateType
    {
        /// <summary>
        /// Root certificate
        /// </summary>
        RootCertificate = 0,

        /// <summary>
        /// Client certificate
        /// </summary>
        ClientCertificate = 1
	}

    /// <summary>
    /// Certificate creation settings
    /// </summary>
    [DataContract]
    public class CertificateCreationSettingsData
    {
        /// <summary>
        /// Indicates whether renewal is enabled
        /// </summary>
        [DataMember]
        public bool IsAutoRenewalEnabled { get; set; }

        /// <summary>
        /// Renewal auto renewal validity in days
        /// </summary>
        [DataMember]
        public int AutoRenewalValidityInDays { get; set; }

        /// <summary>
        /// Key size
        /// </summary>
        [DataMember]
        public int KeySize { get; set; }
    }

    /// <summary>
    /// Certificate renewal result type
    /// </summary>
    public enum CertificateRenewalResultType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Renewal started
        /// </summary>
        RenewingActive = 1,

        /// <summary>
        /// Renewal succeeded
        /// </summary>
        Succeeded = 2,

        /// <summary>
        /// Renewal failed
        /// </summary>
        Failed = 3
    }
}
