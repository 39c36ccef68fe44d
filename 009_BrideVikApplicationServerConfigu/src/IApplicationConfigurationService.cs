/*
 * Declares the WCF service contract through which a configuration client manages installed
 * applications on the server: client registration and users, endpoint parameters and connection
 * checks, recording data, message email and CSV culture settings, file directories, and diagnosis
 * data. All but four operations take an applicationGuid that selects the application;
 * RemoveAllUsers, GetApplicationInfo, GetApplicationInfoDataFromPackage and EnsureAlive do not.
 * Results travel as the data contract types declared alongside, such as ConfigurationUser and
 * OperationResult.
 */
using System.ServiceModel;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
	/// <summary>
	/// Interface of the Configuration service
	/// </summary>
	[ServiceContract]
	public interface IApplicationConfigurationService
	{
		[OperationContract]
		void BlockClientRegistration (string applicationGuid);

        /// <summary>
        /// The nullable return lets the service answer with no number of seconds at all.
        /// </summary>
        [OperationContract]
        int? GetRemainingRegistrationTimeInSeconds(string applicationGuid);

        /// <summary>
        /// Returns a StartRegistrationProcessResult whose only member is the GeneratedPin; the
        /// device name, user management mode and role name go in with the request.
        /// </summary>
        [OperationContract]
        StartRegistrationProcessResult StartRegistrationProcess(string applicationGuid, string operatorDeviceName, UserManagementMode userManagementMode, string userRoleName);

        [OperationContract]
        RegistrationState GetRegistrationState(string applicationGuid);

        [OperationContract]
        ConfigurationUser GetLastRegisteredUser(string applicationGuid);

        [OperationContract]
        void ClearLastRegisteredUser(string applicationGuid);

        [OperationContract]
        ConfigurationUser GetUser(string applicationGuid, int id);

        [OperationContract]
        bool RemoveUser(string applicationGuid, int id);

        /// <summary>
        /// Unlike RemoveUser, this takes neither an applicationGuid nor an id.
        /// </summary>
        [OperationContract]
        bool RemoveAllUsers();

        [OperationContract]
        void SetUserRole(string applicationGuid, int userId, string userRole);

        [OperationContract]
        ConfigurationUser [] GetAllUsers(string applicationGuid);

		[OperationContract]
		string [] GetAllUserRoles(string applicationGuid);

		[OperationContract]
		bool IsLocalUserManagementActivated(string applicationGuid);

		[OperationContract]
		ConfigurationEndPoint[] GetAllEndPoints(string applicationGuid);

		/// <summary>
		/// Address and named parameters are set together; ResetEndPointParameters is the
		/// counterpart that takes only the endpoint name.
		/// </summary>
		[OperationContract]
		void SetCustomEndPointParameters(string applicationGuid, string endPointName, string newAddress, NamedParameterData[] newParameters);

		[OperationContract]
		void ResetEndPointParameters(string applicationGuid, string endPointName);

		/// <summary>
		/// The OperationResult carries both a success flag and a ResultText.
		/// </summary>
		[OperationContract]
		OperationResult CheckConnection(string applicationGuid, string endPointName);

		/// <summary>
		/// Keyed by applicationId rather than applicationGuid.
		/// </summary>
		[OperationContract]
		InstalledApplicationInfo GetApplicationInfo(string applicationId);

		/// <summary>
		/// Takes only a package file, so no applicationGuid is passed.
		/// </summary>
		[OperationContract]
		ApplicationInfoData GetApplicationInfoDataFromPackage(string packageFile);

		[OperationContract]
		void EnsureAlive();

		[OperationContract]
        ConfigurationRecordingDataPoint [] GetAllRecordingDataPoints(string applicationGuid);

        [OperationContract]
        ConfigurationRecordingData GetRecordingDataPointValues(string applicationGuid, string recordingDataPointId);

        [OperationContract]
        MessageEmailsSettingsData GetMessageEmailsSettings(string applicationGuid);

        [OperationContract]
        void SetMessageEmailsSettings(string applicationGuid, MessageEmailsSettingsData settings);

        [OperationContract]
        MessageCsvCultureSettingsData GetMessageCsvCultureSettings(string applicationGuid);

        [OperationContract]
        void SetMessageCsvCultureSettings(string applicationGuid, MessageCsvCultureSettingsData settings);

        [OperationContract]
        RecordingCsvCultureSettingsData GetRecordingCsvCultureSettings(string applicationGuid);

        [OperationContract]
        void SetRecordingCsvCultureSettings(string applicationGuid, RecordingCsvCultureSettingsData settings);

        [OperationContract]
        LanguageInfo [] GetSupportedLanguages(string applicationGuid);

        [OperationContract]
        string GetMessageArchivesDirectory(string applicationGuid);

        [OperationContract]
        string GetCsvFilesDirectory(string applicationGuid);

        [OperationContract]
        bool ClearMessageArchivesDirectory(string applicationGuid);

        [OperationContract]
        string GetRecordingFilesDirectory(string applicationGuid);

        [OperationContract]
        string GetCsvRecordingsDirectory(string applicationGuid);

        [OperationContract]
        string GetRecipesDirectory(string applicationGuid);

        [OperationContract]
        bool ClearCsvFilesDirectory(string applicationGuid);

        /// <summary>
        /// Receives a settings object of its own next to one target address, apart from the
        /// SetMessageEmailsSettings call, and returns a string.
        /// </summary>
        [OperationContract]
        string TestSendMessageEmail(string applicationGuid, MessageEmailsSettingsData settings, string emailAddress);

        /// <summary>
        /// Each diagnosis getter takes the names to report and a flag limiting the answer to status
        /// properties; each returned entry pairs a name with GeneralDiagnosisPropertyData values.
        /// </summary>
        [OperationContract]
        EndPointDiagnosisData [] GetEndPointDiagnosisDatas(string applicationGuid, string [] requestedEndPoints, bool statusPropertiesOnly);

        [OperationContract]
        OperatorDeviceDiagnosisData[] GetOperatorDeviceDiagnosisDatas(string applicationGuid, string[] requestedOperatorDevices, bool statusPropertiesOnly);

        /// <summary>
        /// ServiceDiagnosisData nests further ServiceDiagnosisData under Children, so results form
        /// a tree.
        /// </summary>
        [OperationContract]
        ServiceDiagnosisData[] GetServiceDiagnosisDatas(string applicationGuid, string[] requestedServices, bool statusPropertiesOnly);

        /// <summary>
        /// The int object type and the name line up with ObjectType and ObjectName on
        /// DiagnosisErrorLogItemData.
        /// </summary>
        [OperationContract]
        void ClearDiagnosisData(string applicationGuid, int diagnosisObjectType, string diagnosisObjectName);

        [OperationContract]
        void ConfirmActiveDiagnosisErrors(string applicationGuid);

        [OperationContract]
        IEnumerable<DiagnosisErrorLogItemData> GetActiveDiagnosisErrorLogItems(string applicationGuid);

        /// <summary>
        /// idsLargerThan defaults to null when left out; DiagnosisErrorLogItemData carries a long
        /// Id of the same type.
        /// </summary>
        [OperationContract]
        IEnumerable<DiagnosisErrorLogItemData> GetArchivedDiagnosisErrorLogItems(string applicationGuid, long? idsLargerThan = null);
    }
}
