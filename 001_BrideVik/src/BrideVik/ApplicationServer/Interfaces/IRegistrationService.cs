using System.ServiceModel;
using System.ServiceModel.Web;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Contract for client registration, identity, password, language and push notification
    /// settings, plus liveness and interface revision queries.
    /// </summary>
    [ServiceContract]
    public interface IRegistrationService
    {

        /// <summary>
        /// A session is the permission for an application (load specific) to exchange data with the application (assembly).
        /// This function creates a session in the application service, that returns a unique id to access the service.
        /// The sessions are removed by the process supervisor.
        /// The function is supposed to be called by the load specific client applications accessing the application.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>the unique session id to be used with all calls to the application service</returns>
        /// <exception cref="ApplicationNotInstalledException">if the specified application is not installed</exception>
        /// <exception cref="HmiSessionProcessException">if the session process cannot be started</exception>
        [OperationContract]
        [WebInvoke(Method = "POST",
            RequestFormat = WebMessageFormat.Xml, 
            ResponseFormat = WebMessageFormat.Xml, 
            BodyStyle = WebMessageBodyStyle.Bare)]
        RegistrationResult Register(RegisterRequest request);

        /// <summary>
        /// Unregisters a user from this server.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        bool Unregister(UnregisterRequest request);


        /// <summary>
        /// Confirm the identity of a user that wants to connect.
        /// </summary>
        /// <param name="request"></param>
        [OperationContract, WebInvoke]
        void ConfirmNewUserIdentity(ConfirmNewUserIdentityRequest request);

        /// <summary>
        /// Changes user password.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [OperationContract, WebInvoke]
        ChangeControlPasswordResultType ChangeControlPassword(ChangeControlPasswordRequest request);

        /// <summary>
        /// updates client uri in case it changed while the client was inactive
        /// </summary>
        /// <param name="request"></param>
        [OperationContract, WebInvoke]
        void UpdateClientUri(UpdateClientUriRequest request);

        /// <summary>
        /// Sets the language for the session named in the request; read it back with
        /// GetCurrentLanguage.
        /// </summary>
        [OperationContract, WebInvoke]
        void SetCurrentLanguage(SetCurrentLanguageRequest request);

        /// <summary>
        /// Session properties are read through the shared GetPropertyRequest, so the same request
        /// type serves language, supported languages and notification level.
        /// </summary>
        [OperationContract, WebInvoke]
        string GetCurrentLanguage(GetPropertyRequest request);

        /// <summary>
        /// Lists the languages that SetCurrentLanguage can be given for this session.
        /// </summary>
        [OperationContract, WebInvoke]
        GetSupportedLanguagesResult GetSupportedLanguages(GetPropertyRequest request);

        /// <summary>
        /// Sets the level of push notifications sent to this session; read it back with
        /// GetCurrentPushNotificationLevel.
        /// </summary>
        [OperationContract, WebInvoke]
        void SetCurrentPushNotificationLevel(SetCurrentPushNotificationLevelRequest request);

        /// <summary>
        /// Returns the level last set for the session named in the request.
        /// </summary>
        [OperationContract, WebInvoke]
        NotificationLevelType GetCurrentPushNotificationLevel(GetPropertyRequest request);

        /// <summary>
        /// used to query if the application manager is alive and has reached a readyness state
        /// </summary>
        /// <returns></returns>
        [OperationContract, WebGet]
        bool IsAlive();

        /// <summary>
        /// used to query what application manager interface revision is supported
        /// </summary>
        /// <returns></returns>
        [OperationContract, WebGet]
        string AppManagerInterfaceVersion();
    }
}
