/*
 * Defines the request messages for device registration and per-user settings, plus QrCodeData.
 * Each request except RegisterRequest identifies its caller with a UserToken. RegisterRequest
 * instead carries the device name, the notification type, a key and the server application name.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using BrideVik.Web.Interfaces;

    using System.Runtime.Serialization;

    /// <summary>
    /// Has no [DataContract] or [DataMember] attributes, so it stands outside the data contracts
    /// here. DataContractSerializer, if used on it, treats it as a plain type and serializes all
    /// public read/write properties. LocalPort is nullable, so an absent port stays distinct from
    /// 0.
    /// </summary>
    public class QrCodeData
    {
        public string Pin {  get; set; }

        public string ApplicationName { get; set; }

        public string ServerName { get; set; }

        public string LocalIpAddress { get; set; }

        public int? LocalPort { get; set; }
    }

    [DataContract]
    public class ChangeControlPasswordRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string OldControlPassword { get; set; }

        [DataMember]
        public string NewControlPassword { get; set; }
    }

    [DataContract]
    public class ConfirmNewUserIdentityRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        /// <summary>
        /// A plain bool, so a sender that omits it deserializes as false.
        /// </summary>
        [DataMember]
        public bool IsCanceledByUser { get; set; }
    }

    [DataContract]
    public class RegisterRequest
    {
        [DataMember]
        public string DeviceName { get; set; }

        /// <summary>
        /// DeviceNotificationType and NotificationLevelType come from BrideVik.Web.Interfaces,
        /// which is why that namespace is imported.
        /// </summary>
        [DataMember]
        public DeviceNotificationType DeviceNotificationType { get; set; }

        [DataMember]
        public string CypheredKey { get; set; }

        [DataMember]
        public string ServerApplicationName { get; set; }
    }


    [DataContract]
    public class SetCurrentLanguageRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string LanguageId { get; set; }
    }

    [DataContract]
    public class SetCurrentPushNotificationLevelRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public NotificationLevelType PushNotificationLevel { get; set; }
    }

    [DataContract]
    public class UnregisterRequest
    {
        [DataMember]
        public string UserToken { get; set; }
    }

    [DataContract]
    public class UpdateClientUriRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string ClientUri { get; set; }
    }
}
