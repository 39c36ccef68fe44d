namespace BrideVik.ApplicationServer.Interfaces
{
    using BrideVik.Web.Interfaces;

    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class GetSupportedLanguagesResult
    {
        [DataMember]
        public LanguageInfo[] SupportedLanguages { get; set; }
    }

    [DataContract]
    public class InstallApplicationResult
    {
        [DataMember]
        public string AppGuid { get; set; }

        [DataMember]
        public InstallApplicationResultType ResultType { get; set; }
    }

    [DataContract]
    public class LanguageInfo
    {
        [DataMember]
        public string LanguageId { get; set; }

        [DataMember]
        public string LanguageName { get; set; }
    }

    [DataContract]
    public class RegistrationResult
    {
        /// <summary>
        /// Declared explicitly because adding the errorType constructor removes the implicit
        /// parameterless one. DataContractSerializer does not call constructors when deserializing,
        /// so neither constructor runs on the receiving side.
        /// </summary>
        public RegistrationResult() { }

        /// <summary>
        /// Shorthand for a reply that carries only an error code, leaving every other property null
        /// or default.
        /// </summary>
        public RegistrationResult(RegistrationResultErrorType errorType)
        {
            Error = errorType;
        }

        [DataMember]
        public RegistrationResultErrorType Error { get; set; }

        [DataMember]
        public string CypheredServerCertificateThumbprint { get; set; }

        /// <summary>
        /// Not required: Certifcate check is done via CypheredServerCertificateThumbprint
        /// </summary>
#pragma warning disable 0618
        [Obsolete("Jan 2024: Not required: Certifcate check is done via CypheredServerCertificateThumbprint")]
        [DataMember]
#pragma warning restore 0618
        public string CypheredServerCertificate { get; set; }

        /// <summary>
        /// Not required: Certifcate check is done via CypheredServerCertificateThumbprint
        /// </summary>
#pragma warning disable 0618
        [Obsolete("Jan 2024: Not required: Certifcate check is done via CypheredServerCertificateThumbprint")]
        [DataMember]
#pragma warning restore 0618
        public string CypheredServerRootCertificate { get; set; }

        /// <summary>
        /// Property names double as serialized member names, so renaming this or any other Cyphered
        /// or Ciphered property changes the contract.
        /// </summary>
        [DataMember]
        public string CypheredUserId { get; set; }

        [DataMember]
        public string CypheredUserName { get; set; }

        [DataMember]
        public string CypheredPassword { get; set; }

        [DataMember]
        public string CypheredControlPin { get; set; }

        [DataMember]
        public string CipheredRegistrationPin { get; set; }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string ApplicationRuntimeGuid { get; set; }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string ServerGuid { get; set; }

        /// <summary>
        /// GatewayIdentityInfo and UserManagementMode are carried as-is; this class sets no
        /// defaults for them beyond null and the enum's zero value.
        /// </summary>
        [DataMember]
        public GatewayIdentityInfo GatewayIdentityInfo { get; set; }

        [DataMember]
        public UserManagementMode UserManagementMode {  get; set; }
    }

    [DataContract]
    public class ServerAddressInfo
    {
        /// <summary>
        /// The domain name or IP address that the mobile device/ browser should use
        /// </summary>
        [DataMember]
        public string PublicAddress { get; set; }

        /// <summary>
        /// Nullable, so an address can be sent without a port, and null stays distinct from port 0.
        /// </summary>
        [DataMember]
        public int? PublicPort { get; set; }

        /// <summary>
        /// The IP address that the server should listen on
        /// </summary>
        [DataMember]
        public string LocalIpAddress { get; set; }

        /// <summary>
        /// Nullable like PublicPort, giving the local listening endpoint the same optional-port
        /// rule.
        /// </summary>
        [DataMember]
        public int? LocalPort { get; set; }

        [DataMember]
        public string LocalComputerName { get; set; }
    }

    /// <summary>
    /// Credentials travel as separate UserName, Password and Domain strings next to
    /// ServiceAccountType. No member here combines or checks them.
    /// </summary>
    [DataContract]
    public class ServiceAccountSettings
    {
        [DataMember]
        public ServiceAccountType ServiceAccountType { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Domain { get; set; }
    }
}
