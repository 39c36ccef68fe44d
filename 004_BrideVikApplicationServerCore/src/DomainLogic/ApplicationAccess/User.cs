using System;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Represents a registered app, which has access to the webservice and its operations.
    /// </summary>
    [DataContract]
    public class User : IOperatorDevice
    {
        /// <summary>
        /// Die eindeutige Id des Users.
        /// </summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// Der eindeutige Name des Users.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// der Name des Client-Gerätes.
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }

        /// <summary>
        /// Typ des zu unterstuetzenden Notification-Systems.
        /// </summary>
        [DataMember]
        public DeviceNotificationType DeviceNotificationType { get; set; }


        /// <summary>
        /// das PIN des Users zur Authentifizierung.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// een PIN des Users zur Korrektur von Bediningsfuntionen
        /// (zB fuer Rezeptkorrekturen).
        /// </summary>
        [DataMember]
        public string ControlPassword { get; set; }


        /// <summary>
        /// liefert den User-Verwaltungsmodus des Users.
        /// </summary>
        [DataMember]
        public UserManagementMode UserManagementMode { get; set; }

        /// <summary>
        /// Liefert die optional zugeordnete User-Role.
        /// </summary>
        [DataMember]
        public string UserRoleName { get; set; }

        /// <summary>
        /// liefert die Application-Guid der registrierten App.
        /// </summary>
        [DataMember]
        public string ApplicationGuid { get; set; }

        /// <summary>
        /// Datum und Uhrzeit, wann auf die App zuletzt zugegriffen wurde.
        /// </summary>
        [DataMember]
        public DateTime LastAccessedOn { get; set; }

        /// <summary>
        /// Datum und Uhrzeit, wann die App erstellt wurde.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Enthaelt die Adresse des MobileClients an den Push-Notifications versendet werden.
        /// </summary>
        [DataMember]
        public string PushNotificationUri { get; set; }


        /// <summary>
        /// liefert die derzeit eingestellte Sprache.
        /// Im Format zeiger pro Hand "de-de" "en-us".
        /// </summary>
        [DataMember]
        public string Language { get; set; }


        /// <summary>
        /// Liefert die Push-Notification-Einstellungen des Users.
        /// </summary>
        [DataMember]
        public NotificationLevelType PushNotificationLevel { get; set; }


        /// <summary>
        /// Default ctor for (de)serialization
        /// </summary>
        public User() { }

        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="deviceName"></param>
        /// <param name="deviceType"></param>
        /// <param name="createdOn"></param>
        /// <param name="password"></param>
        /// <param name="userManagementMode">User-Verwaltungsmodus des neuen Users</param>
        /// <param name="applicationGuid"></param>
        public User(int userId, string userName, string deviceName, DeviceNotificationType deviceType, DateTime createdOn, string password,
            UserManagementMode userManagementMode, string applicationGuid)
        {
            // LastAccessedOn, ControlPassword, UserRoleName, PushNotificationUri, Language and
            // PushNotificationLevel keep their defaults. Callers such as Register set them
            // afterwards.
            UserId = userId;
            UserName = userName;
            DeviceName = deviceName;
            CreatedOn = createdOn;
            Password = password;
            UserManagementMode = userManagementMode;
            ApplicationGuid = applicationGuid;
            DeviceNotificationType = deviceType;
        }



        /// <summary>
        /// Erzeugt eine ConfigurationUSer Instanz.
        /// </summary>
        /// <returns></returns>
        public ConfigurationUser CreateConfigurationUser()
        {
            // RegistrationService locks the User instance while changing it, so locking this gives
            // a consistent copy.
            lock (this)
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var res = new ConfigurationUser();
                // Password, ControlPassword and ApplicationGuid are not copied into the
                // configuration view.
                res.UserId = UserId;
                res.UserName = UserName;
                res.DeviceName = DeviceName;
                res.UserManagementMode = UserManagementMode;
                res.LastAccessedOn = LastAccessedOn;
                res.CreatedOn = CreatedOn;
                res.RoleName = UserRoleName;
                res.PushNotificationUri = PushNotificationUri;
                res.DeviceNotificationType = DeviceNotificationType;
                res.Language = Language;
                res.PushNotificationLevel = PushNotificationLevel;
                return res;
            }
        }




        /// <summary>
        /// Liefert den im Gateway global eindeutigen OperatorDevice-Namen.
        /// Dieser Name ist identisch mit dem Namen des Benutzers.
        /// </summary>
        public string GatewayOperatorDeviceName => UserName;

        /// <summary>
        /// Der Role-Name des OperatorDevice.
        /// </summary>
        public string GatewayUserRoleName => UserRoleName;
    }
}
