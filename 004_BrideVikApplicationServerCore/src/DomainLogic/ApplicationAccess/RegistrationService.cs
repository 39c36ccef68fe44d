/*
 * Keeps the registered users of one application in memory and in the data directory, and runs the
 * registration of new client devices. Users live in an observable list, which is exposed
 * read-only, and in a dictionary keyed by user id; every add or remove updates both, and SaveUsers
 * writes the list back. A registration starts with StartRegistrationProcess, which sets a PIN and
 * opens a 300-second window. Register then builds a pending User and an encrypted answer, and
 * ConfirmNewUserIdentity finally adds that user. BlockRegistrationViaAppManager ends a session and
 * discards any pending user. Registration fields are guarded by m_RegistrationLockObject, the list
 * and dictionary by their own monitors, and single users by locking the User object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Web.Interfaces;
#pragma warning disable 472

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Internal service class.
    /// </summary>
    public sealed class RegistrationService : IDisposable, IOperatorDeviceAccess
    {
        /// <summary>
        /// ist das Startdatum, an dem der Setup-Registrierungsprozess gestartet wurde.
        /// Null, wenn der Prozess neu ist (efrirdnungs-Pin erzeugt), oder nicht gestartet wurde.
        /// </summary>
        private DateTime? m_StartRegistrationTime;

        /// <summary>
        /// Enthaelt einen USer, der ueber den App-Manager hinzu kam und eingerichtet wird,
        /// aber noch nicht eindeutig gespeichert wurde. Dieser User wird bei einem Abbruch wieder geloescht.
        /// </summary>
        private User m_NewRegisteredUserViaAppManager;


        /// <summary>
        /// Every element must be a User, because GetUsersList and SaveUsers cast each one. Writers
        /// lock the collection itself, and m_UsersReadOnly wraps this same instance.
        /// </summary>
        private readonly ObservableCollection<IOperatorDevice> m_Users;
        private readonly ReadOnlyObservableCollection<IOperatorDevice> m_UsersReadOnly;

        /// <summary>
        /// Lookup by UserId, filled in the constructor and changed together with m_Users. A
        /// duplicate id makes Add throw, so ids must be unique.
        /// </summary>
        private readonly Dictionary<int, User> m_UsersDictionary;

        /// <summary>
        /// Maximale Zeit im App-Manager fuer die Einrichtung eines Users in Sekunden. 
        /// </summary>
        private const int m_MaxRegistrationTimeInSeconds = 5 * 60; // 5 Minuten
        
        /// <summary>
        /// Copied once in the constructor. An empty list means roles are not in use, which makes
        /// HasUserRoles false.
        /// </summary>
        private readonly List<string> m_AvailableUserRoles;

        /// <summary>
        /// enthaelt die Id des zuletzt eingerichteten Users.
        /// Die Id wird per Polling auf dem AppManager abgefragt.
        /// </summary>
        private int? m_LastRegisteredUserId;


        /// <summary>
        /// Folder that UsersPersistence reads in the constructor and writes in SaveUsers.
        /// </summary>
        private readonly string m_DataDirectory;


        /// <summary>
        /// Guards the PIN, user name, role, mode, start time, pending user and last id. Monitors
        /// are reentrant, so nested calls such as Register to IsRegistrationViaAppManagerAllowed to
        /// BlockRegistrationViaAppManager take it again without blocking.
        /// </summary>
        private readonly object m_RegistrationLockObject;

        /// <summary>
        /// Name given to the next user that Register creates. It is set by StartRegistrationProcess
        /// and replaced in auto-registration.
        /// </summary>
        private string m_RegistrationUserName;

        /// <summary>
        /// User-Role des zu erfassenden Users.
        /// </summary>
        private string m_RegistrationUserRole;

        /// <summary>
        /// enthaelt die eben vergebene PIN
        /// </summary>
        private string m_RegistrationPin;

        /// <summary>
        /// enthaelt den usermanagement modus des kommenden users.
        /// </summary>
        private UserManagementMode m_RegistrationUserManagementMode;

        /// <summary>
        /// Copied unencrypted into each successful RegistrationResult.
        /// </summary>
        private readonly string m_ApplicationName;
        private readonly string m_ApplicationRuntimeGuid;
        private readonly string m_ApplicationId;
        /// <summary>
        /// Used only by GetOperatorDeviceDiagnosisDatas.
        /// </summary>
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        /// <summary>
        /// Hands out user ids, is told of added and removed users, and supplies gateway identity
        /// data and the auto-registration password.
        /// </summary>
        private readonly IApplicationServiceContext m_ApplicationServiceContext;


        /// <inheritdoc />
        public event EventHandler<PropertyChangedEventArgs> OperatorDeviceChanged;

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IOperatorDevice> OperatorDevices
        {
            // Callers get a live read-only view, so they see later adds and removes on m_Users
            // without calling this again.
            get
            {
                lock (m_UsersReadOnly)
                {
                    return m_UsersReadOnly;
                }
            }
        }

        /// <summary>
        /// liefert alle aktiven User. 
        /// </summary>
        /// <returns></returns>
        public List<User> GetUsersList()
        {
            lock (m_Users)
            {
                // A copy is made under the lock so callers can iterate it while other threads
                // change m_Users.
                return m_Users.Cast<User>().ToList();
            }
        }

        /// <summary>
        /// Liefert eine Liste der verfuegbaren Rollen.
        /// </summary>
        /// <returns></returns>
        public List<string> GetUserRolesList()
        {
            // Returns a copy so callers cannot change the configured roles. The null branch falls
            // back to an empty list.
            return (m_AvailableUserRoles?.ToList()) ?? (new List<string>());
        }

        /// <remarks />
        public bool HasUserRoles => SharedUtilities.AnyAllowNull(m_AvailableUserRoles);


        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="dataDirectory"></param>
        /// <param name="applicationServiceContext"></param>
        /// <param name="applicationName"></param>
        /// <param name="applicationRuntimeGuid"></param>
        /// <param name="applicationId"></param>
        /// <param name="userRoles"></param>
        /// <param name="diagnosisAccess"></param>
        internal RegistrationService(string dataDirectory, IApplicationServiceContext applicationServiceContext, string applicationName, string applicationRuntimeGuid, string applicationId, IEnumerable<string> userRoles,
            [NotNull] IDiagnosisAccess diagnosisAccess)
        {
            // dataDirectory, applicationServiceContext, userRoles and diagnosisAccess must not be
            // null; the three application strings may be.
            if (dataDirectory == null) { throw new ArgumentNullException(nameof(dataDirectory)); }
            if (applicationServiceContext == null) { throw new ArgumentNullException(nameof(applicationServiceContext)); }
            if (null == userRoles) { throw new ArgumentNullException(nameof(userRoles)); }

            m_ApplicationName = applicationName;
            m_ApplicationRuntimeGuid = applicationRuntimeGuid;
            m_ApplicationId = applicationId;
            m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));

            m_RegistrationLockObject = new object();
            m_DataDirectory = dataDirectory;
            m_ApplicationServiceContext = applicationServiceContext;

            // Takes a snapshot, so later changes to the caller's sequence have no effect.
            m_AvailableUserRoles = userRoles.ToList();


            // Persisted users are loaded first; the read-only wrapper on the next line tracks this
            // collection from then on.
            m_Users = new ObservableCollection<IOperatorDevice>(UsersPersistence.LoadFromFile(dataDirectory));
            m_UsersReadOnly = new ReadOnlyObservableCollection<IOperatorDevice>(m_Users);


            /*
             * Alle User in das Dictionary packen.
             * Wenn es keine Roles gibt, dann den UserRole Namen sicherheitshalber loeschen.
             */
            m_UsersDictionary = new Dictionary<int, User>();
            // A duplicate UserId in the loaded file makes Dictionary.Add throw, and the
            // constructor fails.
            foreach (User user in m_Users)
            {
                // Role names are cleared only in memory here. They reach the file on the next
                // SaveUsers, for example from Dispose.
                if (HasUserRoles == false)
                {
                    user.UserRoleName = null;
                }
                m_UsersDictionary.Add(user.UserId, user);
            }

            // Read once. A non-empty value enables auto-registration for the life of this
            // instance.
            m_AutoRegistrationPassword = m_ApplicationServiceContext.AutoRegistrationPasswordOrNull;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Persists users on shutdown. SaveUsers already logs its own errors, so this catch is
            // a second guard that keeps Dispose from throwing.
            try
            {
                SaveUsers();
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
            }
        }

        /// <summary>
        /// Raises OperatorDeviceChanged with the user as sender. Copying the handler to a local
        /// first keeps a concurrent unsubscribe from causing a null call.
        /// </summary>
        private void InvokeUserChanged(User user, string propertyName)
        {
            if (user == null) { throw new ArgumentNullException(nameof(user)); }
            if (propertyName == null) { throw new ArgumentNullException(nameof(propertyName)); }

            var eh = OperatorDeviceChanged;
            eh?.Invoke(user, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Setzt eine User-Role fuer einen User. Falls der User nicht gefunden wird, tut die Funktion nichts.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newRoleName"></param>
        internal void SetUserRole(int userId, string newRoleName)
        {
            // An unknown id makes the whole call do nothing: no save and no event.
            var user = GetUser(userId);
            if (null != user)
            {
                // The role must be one of the configured roles. With no roles configured the list
                // is empty, so every call returns here, null included.
                var notAllowed = !GetUserRolesList().Contains(newRoleName);
                if (notAllowed) { return; }

                lock (user)
                {
                    user.UserRoleName = newRoleName;
                }

                // The save comes first, then the event. The event names GatewayUserRoleName, which
                // mirrors UserRoleName.
                SaveUsers();
                InvokeUserChanged(user, nameof(User.GatewayUserRoleName));
            }
        }

        /// <summary>
        /// Startet den Registrierungsprozess und liefert die eben erzeugte PIN.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userManagementMode">Modus des kommenden Users</param>
        /// <param name="userRole"></param>
        /// <returns></returns>
        public StartRegistrationProcessResult StartRegistrationProcess(string userName, UserManagementMode userManagementMode, string userRole)
        {
            if (userName == null) { throw new ArgumentNullException(nameof(userName)); }

            m_RegistrationUserManagementMode = userManagementMode;

            // The role is checked only in NoLocalUserManagement mode, and only when it is
            // non-empty. For example, "Admin" missing from the configured roles throws
            // NotSupportedException; null or "" passes.
            if (userManagementMode == UserManagementMode.NoLocalUserManagement)
            {
                var checkRole = !string.IsNullOrEmpty(userRole);
                var knownRole = m_AvailableUserRoles.Contains(userRole);
                if ((checkRole) && (!knownRole)) { throw new NotSupportedException("Unknown user role: " + userRole); }
            }

            lock (m_RegistrationLockObject)
            {
                // Resets any earlier session. ClearLastRegisteredUserId and
                // BlockRegistrationViaAppManager drop the last id, the PIN, the start time and any
                // pending user, and that user is reported to the context as removed.
                ClearLastRegisteredUserId();
                m_StartRegistrationTime = null;
                BlockRegistrationViaAppManager();

                // With a configured auto-registration password, that password serves as the PIN;
                // otherwise PinUtilities creates a fresh one.
                if (IsAutoRegistrationSupported())
                {
                    m_RegistrationPin = m_AutoRegistrationPassword;
                }
                else
                {
                    m_RegistrationPin = PinUtilities.CreatePin();
                }

                m_RegistrationUserName = userName;
                m_RegistrationUserRole = userRole;
                // Runs after the PIN is set, because the 300-second window only opens when the PIN
                // is non-empty.
                SetRegistrationTime();


                // ReSharper disable once UseObjectOrCollectionInitializer
                var result = new StartRegistrationProcessResult();
                // The caller shows this PIN; the client then uses it in Register to protect its
                // public key.
                result.GeneratedPin = m_RegistrationPin;
                return result;
            }

        }

        /// <summary>
        /// liefert den aktuellen Status des Registrierungsprozesses.
        /// </summary>
        public RegistrationState GetRegistrationState()
        {
            lock (m_RegistrationLockObject)
            {
                // An empty PIN means no session was started, or it was ended by
                // BlockRegistrationViaAppManager, by a timeout, or by a confirmation.
                var isRegisterViaApp = string.IsNullOrEmpty(m_RegistrationPin);
                if (isRegisterViaApp)
                {
                    return RegistrationState.NoRegistrationPossible;
                }

                // On timeout this call itself runs BlockRegistrationViaAppManager, which clears
                // the PIN. So the first call after expiry returns RegistrationTimeout, and every
                // later call returns NoRegistrationPossible.
                var remainingTime = GetRemainingRegistrationTimeInSeconds();
                var timeIsOver = !remainingTime.HasValue;

                if (timeIsOver)
                {
                    return RegistrationState.RegistrationTimeout;
                }

                return RegistrationState.RegistrationAllowed;
            }
        }

        /// <summary>
        /// wenn der Registrierungsprozess aktiv ist, wird die verbleibende Wartezeit im App-Manager fuer die Einrichtung zurueck gegeben.
        /// </summary>
        /// <returns></returns>
        public int? GetRemainingRegistrationTimeInSeconds()
        {
            lock (m_RegistrationLockObject)
            {
                // Null means no window is open, which callers treat the same as expired.
                if (!m_StartRegistrationTime.HasValue) { return null; }

                // Elapsed local time, rounded to whole seconds. For example, 299.6 s rounds to
                // 300, which is not over and returns 0; 300.6 s rounds to 301, which is over, so
                // the session is blocked and null is returned.
                var seconds = Convert.ToInt32((DateTime.Now - m_StartRegistrationTime.Value).TotalSeconds);
                var timeIsOver = (seconds > m_MaxRegistrationTimeInSeconds);

                if (timeIsOver)
                {
                    BlockRegistrationViaAppManager();
                    return null;
                }
                // For example, 120 seconds elapsed gives 300 - 120 = 180.
                return m_MaxRegistrationTimeInSeconds - seconds;
            }
        }

        /// <summary>
        /// liefert die Id des zuletzt vom AppManager eingerichteten Users.
        /// </summary>
        /// <returns></returns>
        public int? GetLastRegisteredUserId()
        {
            return m_LastRegisteredUserId;
        }

        /// <summary>
        /// loescht die Id des zuletzt vom AppManager eingerichteten Users.
        /// </summary>
        /// <returns></returns>
        public void ClearLastRegisteredUserId()
        {
            // Clearing the id also ends any running session and discards its pending user.
            lock (m_RegistrationLockObject)
            {
                BlockRegistrationViaAppManager();
                m_LastRegisteredUserId = null;
            }
        }


        /// <summary>
        /// Registriert einen Client und erzeugt ein entsprechendes User-Objekt.
        /// </summary>
        /// <param name="deviceName">Informativer Name des Registrierungsvorgangs, wie beispielsweise "Samsung Galaxy S3".</param>
        /// <param name="deviceNotificationType"></param>
        /// <param name="cypheredClientPublicKey">Oeffentlicher Schluessel des Clients (verschluesselt)</param>
        /// <param name="applicationGuid"></param>
        /// <param name="isControlPinRequired"></param>
        /// <returns></returns>
        public RegistrationResult Register(string deviceName, DeviceNotificationType deviceNotificationType,
            string cypheredClientPublicKey, string applicationGuid, bool isControlPinRequired)
        {
            // Rejected before the lock is taken, so no registration state changes.
            if (String.IsNullOrEmpty(deviceName))
            {
                return new RegistrationResult(RegistrationResultErrorType.MissingDeviceNameError);
            }

            lock (m_RegistrationLockObject)
            {
                // App-manager registration needs a PIN (or auto-registration), time left in the
                // window, and no pending user. With auto-registration on, the request gets past
                // this check even without a started session.
                var isRegistrationViaAppManagerAllowed = IsRegistrationViaAppManagerAllowed();
                var isAutoRegistrationSupported = IsAutoRegistrationSupported();
                if ((!isRegistrationViaAppManagerAllowed) && (!isAutoRegistrationSupported))
                {
                    return new RegistrationResult(RegistrationResultErrorType.RegistrationNotAllowed);
                }

                // Auto-registration replaces the values from StartRegistrationProcess: the
                // password becomes the PIN, the name is the first free "User_n", and the role is
                // the first configured role.
                if (isAutoRegistrationSupported)
                {
                    m_RegistrationPin = m_AutoRegistrationPassword;
                    m_RegistrationUserName = GetNextFreeUserName();
                    m_RegistrationUserRole = GetFirstRoleOrNull();
                }

                // Rejects a name and device pair that is already registered; the match ignores
                // case.
                if (GetUser(m_RegistrationUserName, deviceName) != null)
                {
                    return new RegistrationResult(RegistrationResultErrorType.UserNameIsAlreadyTaken);
                }

                // Trimming keeps whitespace from changing the key. Client and server must use the
                // same trimmed PIN, since it is the key for recovering the client key.
                m_RegistrationPin = m_RegistrationPin?.Trim();
                cypheredClientPublicKey = cypheredClientPublicKey?.Trim();
                var clientPublicKey = XorEncryption.DecryptsWithXorToUnicodeString(cypheredClientPublicKey, m_RegistrationPin);
                // Each registration gets a new password. A control PIN is made too, but it is kept
                // only when the client asks for one; otherwise it stays null.
                var newPassword = PinUtilities.CreatePassword();

                var newControlPin = PinUtilities.CreatePin();
                if (!isControlPinRequired)
                {
                    newControlPin = null;
                }



                // The id comes from the context, not from the local list.
                var nextId = GetNextUserId();
                // Null when the gateway has no identity info.
                var clientCertThumbprint = GetClientCertificateThumbprint();
                // Da der Lock die gesamte Methode abtrennt, ist hier der User auch solo vorhanden und kann ohne zusaetzlichen Lock angelegt werden.
                var newUser = new User(nextId, m_RegistrationUserName, deviceName, deviceNotificationType, DateTime.Now, newPassword, m_RegistrationUserManagementMode, applicationGuid);
                newUser.LastAccessedOn = DateTime.Now;
                newUser.ControlPassword = newControlPin;
                newUser.UserRoleName = m_RegistrationUserRole;
                newUser.PushNotificationLevel = NotificationLevelType.Instant;

                // Only in an app-manager session is the user held as pending; that blocks further
                // Register calls until it is confirmed or the session is blocked. A pure
                // auto-registration leaves no pending user.
                if (isRegistrationViaAppManagerAllowed)
                {
                    m_NewRegisteredUserViaAppManager = newUser;
                }

                // The context learns of the user now, but the user joins m_Users and the file only
                // in ConfirmNewUserIdentity.
                m_ApplicationServiceContext.UserAdded(newUser);

                // The result is first filled in plain text, then the secret fields are encrypted
                // in place, so on failure no partial answer is returned.
                var result = new RegistrationResult(RegistrationResultErrorType.Success);
                result.CipheredRegistrationPin = m_RegistrationPin;
                result.CypheredUserId = newUser.UserId.ToString(CultureInfo.InvariantCulture);
                result.CypheredServerCertificateThumbprint = clientCertThumbprint;
                result.CypheredControlPin = newControlPin;
                result.CypheredUserName = m_RegistrationUserName;
                result.CypheredPassword = newPassword;
                result.ApplicationName = m_ApplicationName;
                result.ApplicationId = m_ApplicationId;
                result.ApplicationRuntimeGuid = m_ApplicationRuntimeGuid;
                result.ServerName = m_ApplicationServiceContext.GetFullyQulifiedGatewayName();
                result.ServerGuid = m_ApplicationServiceContext.GatewayGuid;
                result.UserManagementMode = m_RegistrationUserManagementMode;
                result.GatewayIdentityInfo = m_ApplicationServiceContext.GetGatewayIdentityInfo();
                // Secret fields are encrypted to Base64 with the client key. Application name,
                // ids, server name, GUID, mode and identity info are sent unencrypted.
                try
                {
                    result.CipheredRegistrationPin = SymmetricEncryption.EncryptToBase64String(result.CipheredRegistrationPin, clientPublicKey);
                    result.CypheredUserId = SymmetricEncryption.EncryptToBase64String(result.CypheredUserId, clientPublicKey);
                    result.CypheredServerCertificateThumbprint = SymmetricEncryption.EncryptToBase64String(result.CypheredServerCertificateThumbprint, clientPublicKey);
                    result.CypheredControlPin = SymmetricEncryption.EncryptToBase64String(result.CypheredControlPin, clientPublicKey);
                    result.CypheredUserName = SymmetricEncryption.EncryptToBase64String(result.CypheredUserName, clientPublicKey);
                    result.CypheredPassword = SymmetricEncryption.EncryptToBase64String(result.CypheredPassword, clientPublicKey);
                }
                catch (FormatException exc)
                {
                    AppTracer.WriteLine(exc);
                    // Any encryption failure ends the session, which clears the PIN and discards
                    // and reports the pending user, and returns only an error code.
                    BlockRegistrationViaAppManager();
                    return new RegistrationResult(RegistrationResultErrorType.CouldNotEncryptRegistrationAnswer);
                }
                catch (Exception exc)
                {
                    AppTracer.WriteLine(exc);
                    BlockRegistrationViaAppManager();
                    return new RegistrationResult(RegistrationResultErrorType.CouldNotEncryptRegistrationAnswer);
                }

                AppTracer.WriteLine("Returning result with GatewayIdentityInfo = " + result.GatewayIdentityInfo.ActiveOperationMode);

                return result;
            }
        }

        /// <summary>
        /// Bestätigt die Aktion zur Einrichtung eines neuen Users im App-Manager.
        /// </summary>
        /// <param name="isCanceledByUser">True, wenn der Prozess durch den User vor Ende abgebrochen wurde.</param>
        /// <param name="newUser">Der neu erzeugte User</param>
        public void ConfirmNewUserIdentity(bool isCanceledByUser, User newUser)
        {
            lock (m_RegistrationLockObject)
            {
                // The pending user is identified by its name. With no pending user the right side
                // is null, so only a user with a null name counts as a match, and it then returns
                // on the next line.
                var isNewUserRequest = newUser.GatewayOperatorDeviceName == m_NewRegisteredUserViaAppManager?.GatewayOperatorDeviceName;
                if (isNewUserRequest)
                {
                    if (m_NewRegisteredUserViaAppManager == null) { return; }
                    // Cancelling the pending user lets BlockRegistrationViaAppManager report it as
                    // removed and close the session.
                    if (isCanceledByUser)
                    {
                        BlockRegistrationViaAppManager();
                        return;
                    }
                }
                else
                {
                    // A user that is not pending, such as one from auto-registration, is reported
                    // as removed on cancel. If not cancelled, it is added below.
                    if (isCanceledByUser)
                    {
                        m_ApplicationServiceContext.UserRemoved(newUser);
                        return;
                    }
                }

                // Added to both stores under their own locks. Dictionary.Add throws if the id
                // already exists.
                lock (m_Users)
                {
                    m_Users.Add(newUser);
                }
                lock (m_UsersDictionary)
                {
                    m_UsersDictionary.Add(newUser.UserId, newUser);
                }

                SaveUsers();
                AppTracer.WriteLineInformation("NewUser", m_ApplicationName, newUser.GatewayOperatorDeviceName);

                // Set for the app manager to poll; the pending slot is then freed.
                m_LastRegisteredUserId = newUser.UserId;
                m_NewRegisteredUserViaAppManager = null;

                // Ends the session after a confirmed app-manager user, so the PIN cannot register
                // a second device. Confirmations that were not pending leave the session as it is.
                if (isNewUserRequest)
                {
                    BlockRegistrationViaAppManager();
                }
            }
        }

        /// <summary>
        /// Aendert das Control-Passwort und gibt ein Ergebnis zurueck, da auch negative Resultate relevant sind
        /// </summary>
        /// <param name="userId">Die Id des User</param>
        /// <param name="oldControlPassword">das alte Passwort</param>
        /// <param name="newControlPassword">das neue, zu setzende Passwort</param>
        /// <returns></returns>
        public ChangeControlPasswordResultType ChangeControlPassword(int userId, string oldControlPassword, string newControlPassword)
        {
            // Unlike the other setters, an unknown id throws NotSupportedException instead of
            // returning false.
            var user = GetUser(userId);
            if (user != null)
            {
                lock (user)
                {
                    // Ordinal comparison, so case matters. A user created without a control PIN
                    // has null, and passing null as the old value matches it.
                    if (user.ControlPassword != oldControlPassword)
                    {
                        return ChangeControlPasswordResultType.WrongOldPinPassword;
                    }

                    // The only rule is at least 4 characters (see IsPasswordOkay).
                    var isPasswordOkay = IsPasswordOkay(newControlPassword);
                    if (!isPasswordOkay)
                    {
                        return ChangeControlPasswordResultType.PinPasswordDoesNotComplyPasswordPolices;
                    }

                    user.ControlPassword = newControlPassword;
                    // Saved while the user lock is held. SaveUsers then takes the m_Users lock
                    // inside it.
                    SaveUsers();

                    return ChangeControlPasswordResultType.Successfull;
                }
            }

            throw new NotSupportedException("User not found");
        }


        /// <summary>
        /// Aendert die Notificaction-Uri des Clients.
        /// </summary>
        /// <param name="userId">Die Id des User</param>
        /// <param name="newUri">die neue Adresse</param>
        public bool UpdateClientUri(int userId, string newUri)
        {
            // Returns false only for an unknown id; the URI itself is not checked.
            var user = GetUser(userId);
            if (user != null)
            {
                lock (user)
                {
                    user.PushNotificationUri = newUri;
                    SaveUsers();
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Aendert die aktuell eingestellte Sprache.
        /// </summary>
        /// <param name="userId">Die Id des User</param>
        /// <param name="newLanguageId">die neue Sprache</param>
        public bool SetCurrentLanguage(int userId, string newLanguageId)
        {
            var user = GetUser(userId);
            if (user != null)
            {
                lock (user)
                {
                    // The language id is stored as given, without any check.
                    user.Language = newLanguageId;
                    SaveUsers();
                }
                AppTracer.WriteLine(user.GatewayOperatorDeviceName + ": Language set to " + newLanguageId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for an unknown id, and also when the user has no language set.
        /// </summary>
        public string GetCurrentLanguage(int userId)
        {
            var user = GetUser(userId);
            if (user != null)
            {
                string language;
                lock (user)
                {
                    language = user.Language;
                }

                return language;
            }

            return null;
        }

        /// <summary>
        /// Aendert das Push-Notification-Level des aktuellen Users.
        /// </summary>
        /// <param name="userId">Die Id des User</param>
        /// <param name="newNotificationLevelType">Das neue NotificationLevelType</param>
        /// <returns></returns>
        public bool SetCurrentPushNotificationLevel(int userId, NotificationLevelType newNotificationLevelType)
        {
            // Returns false only for an unknown id.
            var user = GetUser(userId);
            if (user != null)
            {
                lock (user)
                {
                    user.PushNotificationLevel = newNotificationLevelType;
                    SaveUsers();
                }
                return true;
            }

            return false;
        }


        /// <summary>
        /// Loescht einen User.
        /// </summary>
        /// <param name="user">User, der gelöscht werden soll</param>
        /// <returns></returns>
        public bool Unregister(User user)
        {
            // Null gives false without touching any collection.
            return user != null && RemoveUser(user.UserId);
        }

        /// <summary>
        /// Loescht einen User anhand seiner Id.
        /// </summary>
        /// <param name="userId">Id des Users</param>
        /// <returns></returns>
        public bool RemoveUser(int userId)
        {
            // Two steps: the entry is removed from the dictionary and reported to the context
            // under one lock, then removed from the list and saved under the other.
            User removedUser = null;
            lock (m_UsersDictionary)
            {
                if (m_UsersDictionary.ContainsKey(userId))
                {
                    removedUser = m_UsersDictionary[userId];
                    m_UsersDictionary.Remove(userId);
                    m_ApplicationServiceContext.UserRemoved(removedUser);
                }
            }

            lock (m_Users)
            {
                if (removedUser != null)
                {
                    // Removed by reference. The same object was stored in both collections, so
                    // this finds it.
                    m_Users.Remove(removedUser);
                    SaveUsers();

                    AppTracer.WriteLineInformation("UserDeleted", m_ApplicationName, removedUser.GatewayOperatorDeviceName);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the dictionary lock, then the list lock. It returns true even when there were no
        /// users.
        /// </summary>
        public bool RemoveAllUsers()
        {
            lock (m_UsersDictionary)
            {
                lock (m_Users)
                {
                    if (m_Users == null) { return false; }
                    if (m_UsersDictionary == null) { return false; }

                    // Only users that are also in the dictionary are reported as removed. The list
                    // is then cleared and the empty list is saved.
                    foreach (User user in m_Users)
                    {
                        if (m_UsersDictionary.ContainsKey(user.UserId))
                        {
                            m_UsersDictionary.Remove(user.UserId);
                            m_ApplicationServiceContext.UserRemoved(user);
                        }
                    }
                    m_Users.Clear();
                    SaveUsers();
                }
            }
            return true;
        }


        /// <summary>
        /// Blockiert die Registrierung eines Client via App-Manager.
        /// </summary>
        public void BlockRegistrationViaAppManager()
        {
            lock (m_RegistrationLockObject)
            {
                // A pending user was already announced to the context in Register but never added
                // to m_Users, so removing it is reported only to the context.
                if (m_NewRegisteredUserViaAppManager != null)
                {
                    m_ApplicationServiceContext.UserRemoved(m_NewRegisteredUserViaAppManager);
                }
                // Clearing the PIN and start time closes the window. Name, role and mode stay set
                // until the next StartRegistrationProcess replaces them.
                m_RegistrationPin = null;
                m_NewRegisteredUserViaAppManager = null;
                m_StartRegistrationTime = null;
            }
        }

        /// <summary>
        /// liefert den User anhand seiner UserId.
        /// </summary>
        /// <param name="userId">Id des Users</param>
        /// <returns></returns>
        public User GetUser(int userId)
        {
            // TryGetValue leaves user null when the id is missing, so callers get null.
            lock (m_UsersDictionary)
            {
                User user;
                m_UsersDictionary.TryGetValue(userId, out user);
                return user;
            }
        }

        /// <inheritdoc />
        public OperatorDeviceDiagnosisData[] GetOperatorDeviceDiagnosisDatas(string[] requestedOperatorDevices, bool statusPropertiesOnly)
        {
            // A snapshot is taken so the diagnosis queries below run without holding the m_Users
            // lock.
            IOperatorDevice[] operatorDevicesSnapshot;
            lock (m_Users)
            {
                operatorDevicesSnapshot = m_Users.ToArray();
            }

            // A null request means all current devices, by name. Names passed in are not checked
            // against the user list, and each gets an entry.
            if (requestedOperatorDevices == null)
            {
                requestedOperatorDevices = operatorDevicesSnapshot.Select(a => a.GatewayOperatorDeviceName).ToArray();
            }

            var res = new List<OperatorDeviceDiagnosisData>();
            foreach (var requestedOperatorDevice in requestedOperatorDevices)
            {
                var odData = new OperatorDeviceDiagnosisData { Name = requestedOperatorDevice };
                res.Add(odData);

                // When statusPropertiesOnly is set, only property indices 0 and 1 are requested;
                // otherwise null is passed in place of an index list.
                if (statusPropertiesOnly)
                {
                    odData.Properties =
                        DiagnosisAccessHelper.GetDiagnosisProperties(m_DiagnosisAccess, DiagnosisObjectType.OperatorDevice,
                            requestedOperatorDevice, new[] { 0, 1 });
                }
                else
                {
                    odData.Properties =
                        DiagnosisAccessHelper.GetDiagnosisProperties(m_DiagnosisAccess, DiagnosisObjectType.OperatorDevice,
                            requestedOperatorDevice, null);
                }
            }
            return res.ToArray();
        }


        #region Private Methods

        /// <summary>
        /// Speichert alle User.
        /// (alle Exceptions werden abgefangen).
        /// </summary>
        private void SaveUsers()
        {
            // The copy is made under the lock and the file is written outside it. Errors are only
            // logged, so callers never see a failed save and the in-memory state stays as changed.
            try
            {
                List<User> users;
                lock (m_Users)
                {
                    users = m_Users.Cast<User>().ToList();
                }
                UsersPersistence.SaveToFile(users, m_DataDirectory);
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
            }
        }


        /// <summary>
        /// liefert einen vorhandener User anhand seinem Usernamen und dem Geraetenamen.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        private User GetUser(string userName, string deviceName)
        {
            // Linear scan, ignoring case in the invariant culture. For example, "User_1" with
            // "Pixel" matches a stored "user_1" with "PIXEL".
            lock (m_UsersDictionary)
            {
                foreach (var user in m_UsersDictionary.Values)
                {
                    if ((string.Compare(user.GatewayOperatorDeviceName, userName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        && (string.Compare(user.DeviceName, deviceName, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        return user;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Liefert die UserId des naechsten neuen Users.
        /// </summary>
        /// <returns></returns>
        private int GetNextUserId()
        {
            // The lock serializes only this service's calls; the id itself comes from the context.
            lock (m_Users)
            {
                return m_ApplicationServiceContext.GetNextUserId();
            }
        }


        /// <summary>
        /// setzt die Startzeit des Registrierungsvorgangs im App-Manager
        /// </summary>
        private void SetRegistrationTime()
        {
            // The window opens only when a PIN exists; an empty PIN leaves no start time and
            // therefore no remaining time.
            if (!String.IsNullOrEmpty(m_RegistrationPin))
            {
                m_StartRegistrationTime = DateTime.Now;
            }
            else
            {
                m_StartRegistrationTime = null;
            }
        }
        
        /// <summary>
        /// Prueft, ob die Registrierung eines Client via App-Manager zulaessig ist.
        /// </summary>
        /// <returns></returns>
        private bool IsRegistrationViaAppManagerAllowed()
        {
            lock (m_RegistrationLockObject)
            {
                var pinIsAvailable = (String.IsNullOrEmpty(m_RegistrationPin) == false);

                // Needs a PIN (or auto-registration), an open window and no pending user. The
                // window check can itself run BlockRegistrationViaAppManager on timeout.
                if ((pinIsAvailable || IsAutoRegistrationSupported()) && GetRemainingRegistrationTimeInSeconds().HasValue && m_NewRegisteredUserViaAppManager == null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Prueft, ob der Client sich automatisch registrieren kann. Dieses ist der Fall, wenn eine Passwort konfiguriert wurde.
        /// </summary>
        /// <returns>true, wenn eine Auto-Registrierungs-Passwort konfiguriert wurde. Ansonsten false.</returns>
        private bool IsAutoRegistrationSupported()
        {
            // Any non-empty password counts; its content is not checked.
            return (String.IsNullOrEmpty(m_AutoRegistrationPassword) == false);
        }

        /// <summary>
        /// Liefert den Fingerprint des Zertifikates des Gateways.
        /// </summary>
        /// <returns></returns>
        private string GetClientCertificateThumbprint()
        {
            // Null when the context returns no identity info.
            return m_ApplicationServiceContext.GetGatewayIdentityInfo()?.CertificateThumbprint;
        }


        /// <summary>
        /// Assigned once in the constructor from the context.
        /// </summary>
        private readonly string m_AutoRegistrationPassword;

        /// <summary>
        /// Prueft, ob die die Komplexitaet des uebergebenen Passwortes ausreicht.
        /// </summary>
        /// <param name="newControlPassword"></param>
        /// <returns></returns>
        private bool IsPasswordOkay(string newControlPassword)
        {
            // Null or empty fails. Otherwise only length counts: "1234" passes, "123" fails, and
            // no other complexity is checked.
            if (string.IsNullOrEmpty(newControlPassword))
            {
                return false;
            }

            if (newControlPassword.Length < 4)
            {
                return false;
            }
            return true;
        }

        private string GetFirstRoleOrNull()
        {
            // Returns the first configured role in the original order, or null when none are
            // configured.
            if (m_AvailableUserRoles?.Any() ?? false)
            {
                return m_AvailableUserRoles.First();
            }

            return null;
        }

        /// <summary>
        /// Returns the smallest n of 1 or more for which "User_n" is not yet a user name. For
        /// example, with User_1 and User_3 present, n=1 is taken, n=2 is free, so the result is
        /// "User_2".
        /// </summary>
        private string GetNextFreeUserName()
        {
            var i = 1;
            List<string> currentUserNames;

            lock (m_Users)
            {
                // Contains is exact and case-sensitive, unlike the case-insensitive match in
                // GetUser(userName, deviceName).
                currentUserNames = m_Users.Select(a => a.GatewayOperatorDeviceName).ToList();
                while (true)
                {
                    var userName = "User_" + i.ToString(CultureInfo.InvariantCulture);
                    if (!currentUserNames.Contains(userName))
                    {
                        return userName;
                    }
                    i++;
                }
            }
        }



        #endregion

    }
}
