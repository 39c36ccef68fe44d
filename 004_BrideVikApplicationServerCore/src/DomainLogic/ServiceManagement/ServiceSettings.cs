/*
 * Declares the application server's settings as SettingDescription objects, each built from a
 * group string, a key string and a default value. The static constructor creates one instance of
 * each nested group, and the static properties hand those same instances to every caller. None of
 * this code reads or writes stored values itself; it only describes them. The nested classes have
 * internal constructors, so code outside this assembly reaches the groups only through these
 * properties.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement
{
/// <summary>
/// Define settings types for all required service settings.
/// </summary>
public static class ServiceSettings
{
    /// <summary>
    /// Readonly once the static constructor has run; these are the only group instances the
    /// properties ever return.
    /// </summary>
    private static readonly GeneralSettings m_General;
    private static readonly ServiceAccountSettings m_ServiceAccount;
    private static readonly CertificateCreationSettings m_CertificateCreation;

    static ServiceSettings()
    {
        m_General = new GeneralSettings();
        m_ServiceAccount = new ServiceAccountSettings();
        m_CertificateCreation = new CertificateCreationSettings();
    }

    /// <summary>
    /// Returns the instance built in the static constructor, never a new one, so all callers share
    /// it.
    /// </summary>
    public static GeneralSettings General
    {
        get { return m_General; }
    }

    public static ServiceAccountSettings ServiceAccount
    {
        get { return m_ServiceAccount; }
    }

    public static CertificateCreationSettings CertificateCreation
    {
        get { return m_CertificateCreation; }
    }

    /// <summary>
    /// Groups descriptions under the General string. Private setters mean each one is fixed once
    /// the constructor below has run.
    /// </summary>
    public sealed class GeneralSettings
    {
        public SettingDescription<int> PortNumber { get; private set; }
        public SettingDescription<string> ServerGuid { get; private set; }
        public SettingDescription<string> ServerId { get; private set; }
        public SettingDescription<BrideVik.Web.Interfaces.GatewayOperationMode> GatewayOperationMode { get; private set; }
        public SettingDescription<string> CertificateGuid { get; private set; }
        public SettingDescription<string> ManualPublicAddress { get; private set; }
        public SettingDescription<string> ServerName { get; private set; }
        public SettingDescription<string> ServerPassword { get; private set; }
        public SettingDescription<string> ServerLicenseKey { get; private set; }
        public SettingDescription<bool> IsOfflineServerLogin { get; private set; }
        public SettingDescription<bool> IsAutoStartedOnStartup { get; private set; }
        public SettingDescription<int> LastUserId { get; private set; }
        public SettingDescription<string> NetworkAdapterGuid { get; private set; }
        public SettingDescription<string> NetworkAdapterDisplayName { get; private set; }
        public SettingDescription<int?> MaxLogHistoryInMonths { get; private set; }
        public SettingDescription<bool> IsRemoteInstallGranted { get; private set; }
        public SettingDescription<bool> IsHardwareBoundLicense { get; private set; }
        public SettingDescription<string> HardwareLicenseKeyContent { get; private set; }
        public SettingDescription<string> HardwareLicenseKeySignature { get; private set; }
        public SettingDescription<string> WebServiceUrl { get; private set; }

        /// <summary>
        /// Assigns in a different order from the declarations. The order has no effect, since each
        /// assignment stands alone.
        /// </summary>
        internal GeneralSettings()
        {
            this.PortNumber = new SettingDescription<int>("General", "PortNumber", 9000);
            this.GatewayOperationMode = new SettingDescription<BrideVik.Web.Interfaces.GatewayOperationMode>("General", "GatewayOperationMode", BrideVik.Web.Interfaces.GatewayOperationMode.None);
            // Every string setting in this group defaults to null, and every bool setting to
            // false.
            this.ServerGuid = new SettingDescription<string>("General", "ServerGuid", null);
            this.CertificateGuid = new SettingDescription<string>("General", "CertificateGuid", null);
            this.ManualPublicAddress = new SettingDescription<string>("General", "ManualPublicAddress", null);
            this.ServerName = new SettingDescription<string>("General", "ServerName", null);
            this.ServerPassword = new SettingDescription<string>("General", "ServerPassword", null);
            this.ServerLicenseKey = new SettingDescription<string>("General", "ServerLicenseKey", null);
            this.ServerId = new SettingDescription<string>("General", "ServerId", null);
            this.IsAutoStartedOnStartup = new SettingDescription<bool>("General", "IsAutoStartedOnStartup", false);
            this.IsOfflineServerLogin = new SettingDescription<bool>("General", "IsOfflineServerLogin", false);
            this.LastUserId = new SettingDescription<int>("General", "LastUserId", 1);
            this.NetworkAdapterGuid = new SettingDescription<string>("General", "NetworkAdapterGuid", null);
            this.NetworkAdapterDisplayName = new SettingDescription<string>("General", "NetworkAdapterDisplayName", null);
            // The nullable int lets the default be null, which stays distinct from a value of 0.
            this.MaxLogHistoryInMonths = new SettingDescription<int?>("General", "MaxLogHistoryInMonths", null);
            this.IsRemoteInstallGranted = new SettingDescription<bool>("General", "IsRemoteInstallGranted", false);
            this.IsHardwareBoundLicense = new SettingDescription<bool>("General", "IsHardwareBoundLicense", false);
            this.HardwareLicenseKeyContent = new SettingDescription<string>("General", "HardwareLicenseKeyContent", null);
            this.HardwareLicenseKeySignature = new SettingDescription<string>("General", "HardwareLicenseKeySignature", null);
            // The portal address; unset means WebServiceClientBase.DefaultBaseAddress.
            this.WebServiceUrl = new SettingDescription<string>("General", "WebServiceUrl", null);
        }
    }

    /// <summary>
    /// Holds the account settings under the ServiceAccount group string. The account type defaults
    /// to LocalSystem and the three credential strings to null.
    /// </summary>
    public sealed class ServiceAccountSettings
    {
        public SettingDescription<BrideVik.ApplicationServer.Interfaces.ServiceAccountType> ServiceAccountType { get; private set; }
        public SettingDescription<string> UserName { get; private set; }
        public SettingDescription<string> Password { get; private set; }
        public SettingDescription<string> Domain { get; private set; }

        /// <summary>
        /// Internal, like the other group constructors, so instances can be created only within
        /// this assembly.
        /// </summary>
        internal ServiceAccountSettings()
        {
            this.ServiceAccountType = new SettingDescription<BrideVik.ApplicationServer.Interfaces.ServiceAccountType>("ServiceAccount", "ServiceAccountType", BrideVik.ApplicationServer.Interfaces.ServiceAccountType.LocalSystem);
            this.UserName = new SettingDescription<string>("ServiceAccount", "UserName", null);
            this.Password = new SettingDescription<string>("ServiceAccount", "Password", null);
            this.Domain = new SettingDescription<string>("ServiceAccount", "Domain", null);
        }
    }

    /// <summary>
    /// Unlike the other groups, these descriptions come from get-only auto-property initializers,
    /// which run before the empty constructor body. The group string is CertificateCreationSettings
    /// rather than a short name.
    /// </summary>
    public sealed class CertificateCreationSettings
    {
        public SettingDescription<int> KeySize { get; } = new SettingDescription<int>("CertificateCreationSettings", "KeySize", 2048);
        public SettingDescription<bool> IsAutoRenewalEnabled { get; } = new SettingDescription<bool>("CertificateCreationSettings", "IsAutoRenewalEnabled", false);
        public SettingDescription<int> AutoRenewalValidityInDays { get; } = new SettingDescription<int>("CertificateCreationSettings", "AutoRenewalValidityInDays", 180);

        /// <summary>
        /// Kept only to make construction internal; the initializers above do all the work.
        /// </summary>
        internal CertificateCreationSettings()
        {
        }
    }
}
}
