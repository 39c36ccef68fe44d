using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.EndPointAdapter;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    ///     Represents a collection of all <see cref="ApplicationService" />s installed.
    /// </summary>
    public sealed class ApplicationServiceCollection : IApplicationServiceContext, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance and by code outside this class. Monitor locks are reentrant, so
        /// UpdateApplication can hold this lock while calling UninstallApplication and the private
        /// InstallApplication, which take it again.
        /// </summary>
        public static readonly object InstallerLock = new object();
        /// <summary>
        /// Starts signalled, so waiters on UpdateLock pass straight through until an update resets
        /// it. UpdateApplication always sets it again in its finally block.
        /// </summary>
        private static readonly ManualResetEvent m_UpdateLock = new ManualResetEvent(true);
        private readonly Dictionary<string, ApplicationService> m_Applications;
        private readonly Dictionary<int, User> m_AllUsers;
        private readonly string m_ApplicationsConfigDirectory;
        private readonly string m_ApplicationsDataDirectory;
        private readonly EndPointAdapterService m_EndPointAdapterService;
        private readonly IGatewayIdentityInfoSupport m_GatewayIdentityInfoSupport;
        private readonly object m_LastUserIdLockObject = new object();
        private int m_LastUserId;
        /// <summary>
        /// Volatile so that HasLicenseErrors, called from other threads, sees the manager assigned
        /// by Initialize.
        /// </summary>
        private volatile LicenseStateManager m_LicenseStateManager;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationServiceCollection" /> class.
        /// </summary>
        /// <param name="applicationsConfigDirectory">Directory of the config files of the applications.</param>
        /// <param name="applicationsDataDirectory">Directory of the data files of the applications.</param>
        /// <param name="endPointAdapterService"> end point adapter service.</param>
        /// <param name="gatewayIdentityInfoSupport"> Gateway Identity Info Support.</param>
        /// <param name="autoRegistrationPasswordOrNull">Password for auto registration or null if not set.</param>
        /// <exception cref="ArgumentNullException">
        ///     applicationsConfigDirectory or applicationsDataDirectory or endPointAdapterService or gatewayIdentityInfoSupport
        ///     is null.
        /// </exception>
        public ApplicationServiceCollection(string applicationsConfigDirectory, string applicationsDataDirectory, EndPointAdapterService endPointAdapterService, IGatewayIdentityInfoSupport gatewayIdentityInfoSupport, string autoRegistrationPasswordOrNull)
        {
            if(applicationsConfigDirectory == null)
                throw new ArgumentNullException(nameof(applicationsConfigDirectory));

            if(applicationsDataDirectory == null)
                throw new ArgumentNullException(nameof(applicationsDataDirectory));

            if(endPointAdapterService == null)
                throw new ArgumentNullException(nameof(endPointAdapterService));

            if(gatewayIdentityInfoSupport == null)
                throw new ArgumentNullException(nameof(gatewayIdentityInfoSupport));

            m_ApplicationsConfigDirectory = applicationsConfigDirectory;
            m_ApplicationsDataDirectory = applicationsDataDirectory;
            m_EndPointAdapterService = endPointAdapterService;
            m_GatewayIdentityInfoSupport = gatewayIdentityInfoSupport;
            m_Applications = new Dictionary<string, ApplicationService>();

            m_AllUsers = new Dictionary<int, User>();
            var sources = new List<TextLanguageSource>();

            sources.AddRange(ApplicationServerStandardUtilities.GetTextLanguageSources());
            TextService = new TextService(new SpecificTextServiceSupport(null), sources, "en-us", false);

            // The field is still 0 here, so any positive persisted value is taken. Initialize then
            // raises it in LoadApplications when a loaded user holds a higher id.
            var userId = CoreServices.SettingsManager.GetSettingValue<int>(ServiceSettings.General.LastUserId);
            if(userId > m_LastUserId)
                m_LastUserId = userId;

            AutoRegistrationPasswordOrNull = autoRegistrationPasswordOrNull;
        }

        /// <summary>
        ///     Gets the <seealso cref="ITextService" /> interface.
        /// </summary>
        /// <value>The text service.</value>
        public ITextService TextService { get; }

        /// <summary>
        ///     Gets the update lock afterwards.
        /// </summary>
        /// <value>The update lock.</value>
        /// <returns>A <see cref="WaitHandle" />.</returns>
        public static WaitHandle UpdateLock => m_UpdateLock;

        /// <summary>
        ///     Gets gateway Identity Info
        /// </summary>
        /// <returns>The gateway identity info.</returns>
        public GatewayIdentityInfo GetGatewayIdentityInfo()
        {
            return m_GatewayIdentityInfoSupport.GetGatewayIdentityInfo();
        }

        /// <summary>
        ///  Get GatewayOperationModeSettingValue from the settingmanager
        /// </summary>
        /// <returns>SettingValue</returns>
        public SettingValue GatewayOperationModeSettingValue
        {
            get
            {
                return CoreServices.SettingsManager.GetSettingObject<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            }
        }

        public string AutoRegistrationPasswordOrNull { get; }

        public bool HasLicenseErrors()
        {
            // Before Initialize has run there is no manager, and this reports no license errors.
            // Both Valid and None count as error-free.
            if(m_LicenseStateManager == null)
                return false;

            else if(m_LicenseStateManager.ServerLicenseState == ServerLicenseState.Succeeded || m_LicenseStateManager.ServerLicenseState == ServerLicenseState.Unknown)
                return false;

            else
                return true;
        }

        /// <summary>
        ///     Initializes the <see cref="ApplicationServiceCollection" />.
        /// </summary>
        /// <param name="licenseStateManager">The license state manager.</param>
        public void Initialize(LicenseStateManager licenseStateManager)
        {
            if(licenseStateManager == null)
                throw new ArgumentNullException(nameof(licenseStateManager));

            m_LicenseStateManager = licenseStateManager;

            LoadApplications();
        }

        /// <summary>
        ///     Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The lock is held until every application is disposed and the dictionary is cleared,
            // so no lookup returns an instance that is being disposed.
            lock(m_Applications)
            {
                var tasks = new List<Task>();
                foreach(var application in m_Applications.Values)
                {
                    var applicationToDispose = application;
                    // Applications are disposed in parallel on the thread pool. Each exception is
                    // traced inside its task, so WaitAll does not throw an AggregateException for
                    // them.
                    var t = Task.Run(() =>
                    {
                        try
                        {
                            applicationToDispose.Dispose();
                        }
                        catch(Exception e)
                        {
                            AppTracer.WriteLine(e);
                        }
                    });
                    tasks.Add(t);
                }

                Task.WaitAll(tasks.ToArray());
                m_Applications.Clear();
            }

            lock(m_AllUsers)
            {
                m_AllUsers.Clear();
            }
        }

        /// <summary>
        /// Get installed applications.
        /// </summary>
        /// <returns>An array with <see cref="InstalledApplicationInfo"/>s.</returns>
        public InstalledApplicationInfo[] GetInstalledApplications()
        {
            // Reads from CoreServices.Applications rather than this instance's dictionary. The
            // oldest first install comes first.
            IOrderedEnumerable<ApplicationService> result = CoreServices.Applications.Applications.ToArray().OrderBy(a => a.FirstVersionInstalledOn);
            return result.AnyAllowNull() ?
                result.ToList().Select(application => new InstalledApplicationInfo()
                {
                    ApplicationGuid = application.ApplicationGuid.ToString(),
                    InstalledOn = application.InstalledOn,
                    InstalledBy = application.InstalledBy,
                    ApplicationInfo = application.ApplicationInfo,
                    UniqueApplicationName = application.UniqueApplicationName
                }).ToArray() : Array.Empty<InstalledApplicationInfo>();
        }
      
        /// <summary>
        /// Get the diagnosis error status of all applications.
        /// </summary>
        /// <returns>An array with <see cref="DiagnosisApplicationErrorInfo"/>s.</returns>
        public DiagnosisApplicationErrorInfo[] GetDiagnsosisErrorsOfApplications()
        {
            // Also reads from CoreServices.Applications. Each entry queries that application's
            // diagnosis state at call time.
            return CoreServices.Applications.Applications.Select(b =>
            {
                return new DiagnosisApplicationErrorInfo()
                {
                    ApplicationGuid = b.ApplicationGuid.ToString(),
                    HasActiveSystemErrors = b.DiagnosisAccess.ErrorLogItemManager.HasActiveErrors(),
                    HasErrorStatus = b.DiagnosisAccess.HasErrorStatus(),
                };
            }).ToArray();
        }

		/// <summary>
		///     Gets an enumeration of all <see cref="ApplicationService" />s.
		/// </summary>
		/// <value>An enumeration of all <see cref="ApplicationService" />s.</value>
		public IEnumerable<ApplicationService> Applications
        {
            get
            {
                // Returns a snapshot array, so callers can enumerate it without holding the lock
                // while installs or uninstalls change the dictionary.
                lock(m_Applications)
                    return m_Applications.Values.ToArray();
            }
        }

        /// <summary>
        ///     Gets an enumeration of all users.
        /// </summary>
        /// <value>An enumeration of all users.</value>
        public IEnumerable<User> AllUsers
        {
            get
            {
                lock(m_AllUsers)
                    return m_AllUsers.Values.ToArray();
            }
        }

        /// <summary>
        /// Gets user instance if defined.
        /// </summary>
        /// <param name="userId">Identifier of the user.</param>
        /// <returns>The user instance or undefined if not found.</returns>
        public User GetUser(int userId)
        {
            lock(m_AllUsers)
            {
                if(m_AllUsers.TryGetValue(userId, out var user))
                    return user;
            }

            return null;
        }

        /// <summary>
        ///     Gets the number of user.
        /// </summary>
        /// <value>The number of user.</value>
        public int AllUsersCount
        {
            get
            {
                lock(m_AllUsers)
                    return m_AllUsers.Count;
            }
        }

        /// <summary>
        ///     Gets the fully qualified name of the gateway.
        /// </summary>
        /// <returns>The fully qualified name of the gateway.</returns>
        public string GetFullyQulifiedGatewayName()
        {
            var serverName = CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.ServerName);
            // An empty or unset ServerName setting falls back to the machine name.
            if(!string.IsNullOrEmpty(serverName))
                return serverName;

            return Environment.MachineName;
        }

        /// <summary>
        ///     Gets the gateway password.
        /// </summary>
        /// <returns>The gateway password</returns>
        public string GetGatewayPassword()
        {
            return CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.ServerPassword);
        }

        /// <summary>
        ///     Gets the GUID of the gateway.
        /// </summary>
        /// <value>The GUID of the gateway.</value>
        public string GatewayGuid => CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.ServerGuid);

        /// <summary>
        ///     Gets the GUID of the certificate.
        /// </summary>
        /// <value>The GUID of the certificate.</value>
        public string CertificateGuid => CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.CertificateGuid);

        /// <summary>
        ///     Gets an unique application name.
        /// </summary>
        /// <param name="baseName">Base of the name.</param>
        /// <returns>The unique name.</returns>
        public string GetUniqueApplicationName(string baseName)
        {
            List<string> allAppNames;
            lock(m_Applications)
            {
                // Names are compared in lowercase invariant form, so "Plant" and "plant" collide.
                allAppNames = m_Applications.Values.Select(a => a.UniqueApplicationName.ToLowerInvariant()).ToList();
                // Example: with "Plant" and "plant_1" installed, baseName "Plant" yields
                // "Plant_2". The loop always ends because the set of names is finite. The name is
                // not reserved, so a later install can still collide.
                var i = 0;
                while(true)
                {
                    string name;
                    if(i == 0)
                        name = baseName;
                    else
                        name = baseName + "_" + i.ToString(CultureInfo.InvariantCulture);

                    if(!allAppNames.Contains(name.ToLowerInvariant()))
                        return name;

                    i++;
                }
            }
        }

        /// <summary>
        ///     Gets an <see cref="ApplicationService" /> instance.
        /// </summary>
        /// <param name="appGuid">The unique application GUID.</param>
        /// <returns>The <see cref="ApplicationService" /> instance or null if the application not exists.</returns>
        public ApplicationService GetApplication(string appGuid)
        {
            if(string.IsNullOrEmpty(appGuid))
                return null;

            lock(m_Applications)
            {
                if(m_Applications.TryGetValue(appGuid, out var application))
                    return application;

                return null;
            }
        }

        /// <summary>
        ///     Gets an defined <see cref="ApplicationService" /> instance whith its unique name.
        /// </summary>
        /// <param name="serverApplicationName">The unique application name.</param>
        /// <returns>The <see cref="ApplicationService" /> instance or null if the application not exists.</returns>
        public ApplicationService GetApplicationByName(string serverApplicationName)
        {
            lock(m_Applications)
            {
                // An empty name resolves to the only application when exactly one is installed,
                // and to null otherwise. ApplicationsCount locks m_Applications again, which is
                // allowed because the lock is reentrant.
                if(string.IsNullOrEmpty(serverApplicationName))
                {
                    if(ApplicationsCount == 1)
                    {
                        var application = m_Applications.First();
                        return application.Value;
                    }

                    return null;
                }

                // Only the argument is trimmed. Stored names are compared as they are, apart from
                // lower-casing.
                var name = serverApplicationName.ToLowerInvariant().Trim();
                foreach(var app in m_Applications.Values)
                {
                    if(app.UniqueApplicationName.ToLowerInvariant() == name)
                        return app;
                }

                return null;
            }
        }

        /// <summary>
        ///     Gets number of applications.
        /// </summary>
        /// <value>The number of applications.</value>
        public int ApplicationsCount
        {
            get
            {
                lock(m_Applications)
                    return m_Applications.Count;
            }
        }

        /// <summary>
        /// Install an application from an application package file.
        /// </summary>
        /// <param name="applicationPackageFile">The application package file.</param>
        /// <param name="uniqueApplicationName">The unique application name.</param>
        /// <returns>The <see cref="InstallApplicationResult"/> info.</returns>
        public InstallApplicationResult InstallApplication(string applicationPackageFile, string uniqueApplicationName)
        {
            if(applicationPackageFile == null)
                throw new ArgumentNullException(nameof(applicationPackageFile));

            if(uniqueApplicationName == null)
                throw new ArgumentNullException(nameof(uniqueApplicationName));

            // The whole package is extracted to a temp folder just to read its info. A missing
            // file or an unreadable zip throws from here instead of returning InvalidPacket.
            var applicationInfo = GetApplicationInfoDataFromPackage(applicationPackageFile);
            if(applicationInfo == null)
                return new InstallApplicationResult() { ResultType = InstallApplicationResultType.InvalidPacket };

            if(string.IsNullOrEmpty(applicationInfo.ApplicationId))
                return new InstallApplicationResult() { ResultType = InstallApplicationResultType.MissingApplicationId };

            if(Applications.Any(a => string.Compare(a.UniqueApplicationName, uniqueApplicationName, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                return new InstallApplicationResult() { ResultType = InstallApplicationResultType.UniqueApplicationNameExists };
            }

            // A package that requires a newer interface version than this server provides is
            // rejected. A malformed version string makes Version.Parse throw a FormatException.
            if(!string.IsNullOrEmpty(applicationInfo.AppManagerInterfaceVersion) &&
                    Version.Parse(applicationInfo.AppManagerInterfaceVersion) > ApplicationServerUtilities.AppManagerInterfaceVersion)
            {
                return new InstallApplicationResult() { ResultType = InstallApplicationResultType.AppManagerInterfaceVersionIsToHigh };
            }

            // Every fresh install gets a new GUID. An empty result means the package file was
            // missing or copying and construction failed.
            var newAppGuid = InstallApplication(applicationPackageFile, "Windows", Guid.NewGuid(), uniqueApplicationName, false);
            if(!string.IsNullOrEmpty(newAppGuid))
                AppTracer.WriteLineInformation("AppInstalled", uniqueApplicationName, null);

            return new InstallApplicationResult() { AppGuid = newAppGuid, ResultType = string.IsNullOrEmpty(newAppGuid) ? InstallApplicationResultType.InstallationFailed : InstallApplicationResultType.Installed };
        }

        /// <summary>
        ///     Installs an application.
        /// </summary>
        /// <param name="applicationPackageFileName">Package file.</param>
        /// <param name="installedBy">Name of installer user.</param>
        /// <param name="appGuid">GUID of the application.</param>
        /// <param name="uniqueApplicationName">The unique application name.</param>
        /// <param name="isUpdate">Is application an update of an installed application?</param>
        /// <returns>The GUID of the application or null on error.</returns>
        private string InstallApplication(string applicationPackageFileName, string installedBy, Guid appGuid, string uniqueApplicationName, bool isUpdate)
        {
            // Holds InstallerLock for the whole copy and construct sequence, so installs and
            // uninstalls never overlap.
            lock(InstallerLock)
            {
                string configDirectory = null;
                string appGuidString = null;
                try
                {
                    // When the package file does not exist, nothing is done and appGuidString
                    // stays null, so the caller sees a failure without an exception.
                    if(File.Exists(applicationPackageFileName))
                    {
                        appGuidString = appGuid.ToString();
                        configDirectory = Path.Combine(m_ApplicationsConfigDirectory, appGuidString);
                        if(!Directory.Exists(configDirectory))
                            Directory.CreateDirectory(configDirectory);

                        // A fresh GUID folder under the temp path keeps parallel or earlier
                        // extractions from colliding with this one.
                        var extractDirecory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        ZipFile.ExtractToDirectory(applicationPackageFileName, extractDirecory);

                        var applicationInfoDataFile = Path.Combine(extractDirecory, "ApplicationInfoData.xml");

                        var fileDirectory = extractDirecory;
                        // Packages may wrap their content in a single top-level folder. That
                        // folder is used only when the info file is not at the root and exactly
                        // one subfolder exists. Otherwise the root is copied.
                        if(!File.Exists(applicationInfoDataFile))
                        {
                            var directories = Directory.GetDirectories(extractDirecory);
                            if(directories.Length == 1)
                                fileDirectory = directories[0];
                        }

                        SharedUtilities.CopyDirectory(fileDirectory, configDirectory);
                        Directory.Delete(extractDirecory, true);

                        var dataDirectory = Path.Combine(m_ApplicationsDataDirectory, appGuidString);

                        var application = new ApplicationService(
                            Path.Combine(m_ApplicationsConfigDirectory, appGuidString),
                            dataDirectory,
                            m_EndPointAdapterService,
                            appGuid,
                            this,
                            DateTime.UtcNow,
                            installedBy,
                            uniqueApplicationName,
                            !isUpdate); // Do not install EndPointAdapters on update

                        // Users of the new instance are not added to m_AllUsers here. On update,
                        // UpdateApplication adds them itself after this returns.
                        lock(m_Applications)
                        {
                            m_Applications.Add(appGuidString, application);
                        }

                        OnPropertyChanged(nameof(ApplicationsCount));
                    }
                }
                catch(Exception)
                {
                    // Removes the partially filled config directory. On update, the old one was
                    // already deleted by the uninstall, so the application's config is then gone
                    // while its data directory remains.
                    if(!string.IsNullOrEmpty(configDirectory))
                    {
                        try
                        {
                            Directory.Delete(configDirectory, true);
                        }
                        catch(Exception)
                        {
                            // ignored
                        }
                    }

                    return null;
                }

                return appGuidString;
            }
        }

        /// <summary>
        /// Installs the provided end point adapters of an application.
        /// </summary>
        /// <param name="applicationDirectory">The directory of the application.</param>
        /// <returns>True on success, else false.</returns>
        private bool InstallProvidedEndPointAdaptersOfApplication(string applicationDirectory)
        {
            try
            {
                var wasUpdated = false;
                var directory = Path.Combine(applicationDirectory, "EndPointAdapters");
                if(Directory.Exists(directory))
                {
                    foreach(var endPointAdapterDirectory in Directory.GetDirectories(directory))
                    {
                        // Adapter folders without a readable description are skipped.
                        var adapterDescription = CoreServices.EndPointAdapterService.LoadAdapterDescriptionFromDirectory(endPointAdapterDirectory);
                        if(adapterDescription != null)
                        {
                            var existsAdapter = CoreServices.EndPointAdapterService.FindInstalledAdapterDescription(adapterDescription);
                            // An adapter that is not installed yet is installed. An installed one
                            // is replaced only when the packaged version is strictly higher, so
                            // equal or older versions leave it untouched.
                            if(existsAdapter == null)
                            {
                                CoreServices.EndPointAdapterService.InstallAdapterFromDirectory(endPointAdapterDirectory, false);
                                wasUpdated = true;
                            }
                            else if(existsAdapter.AdapterDescription.AdapterVersion < adapterDescription.AdapterVersion)
                            {
                                CoreServices.EndPointAdapterService.UninstallAdapter(existsAdapter.Directory, true);
                                CoreServices.EndPointAdapterService.InstallAdapterFromDirectory(endPointAdapterDirectory, false);
                                wasUpdated = true;
                            }
                        }
                    }

                    // Refresh runs once after all changes, and only if at least one adapter was
                    // installed or replaced.
                    if(wasUpdated)
                        CoreServices.EndPointAdapterService.Refresh();
                }

                return true;
            }
            catch(Exception e)
            {
                // Any exception stops the loop. Adapters installed before it stay installed.
                AppTracer.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        ///     Updates an application.
        /// </summary>
        /// <param name="applicationGuid">The unique name of the application to update.</param>
        /// <param name="updatedByUser">The user who updates the application.</param>
        /// <param name="applicationPackageFile">The application package file.</param>
        /// <returns>The result type.</returns>
        public UpdateApplicationResultType UpdateApplication(string applicationGuid, string updatedByUser, string applicationPackageFile)
        {
            var application = GetApplication(applicationGuid);
            if(application != null)
            {
                var newApplicationInfo = GetApplicationInfoDataFromPackage(applicationPackageFile);
                if(newApplicationInfo == null)
                {
                    return UpdateApplicationResultType.InvalidPacket;
                }

                // An empty ApplicationId on either side counts as a mismatch, so an application
                // without an id can never be updated.
                if(string.IsNullOrEmpty(application.ApplicationInfo.ApplicationId) || string.IsNullOrEmpty(newApplicationInfo.ApplicationId))
                {
                    return UpdateApplicationResultType.ApplicationIdsNotMatching;
                }

                // Ids are compared case-insensitively.
                if(!string.Equals(application.ApplicationInfo.ApplicationId, newApplicationInfo.ApplicationId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return UpdateApplicationResultType.ApplicationIdsNotMatching;
                }

                if(!string.IsNullOrEmpty(newApplicationInfo.AppManagerInterfaceVersion) &&
                       Version.Parse(newApplicationInfo.AppManagerInterfaceVersion) > ApplicationServerUtilities.AppManagerInterfaceVersion)
                {
                    return UpdateApplicationResultType.AppManagerInterfaceVersionIsToHigh;
                }

                // Captured before the uninstall, because the instance is disposed afterwards. The
                // list is used to drop the old user ids once the reinstall is done.
                var users = application.RegistrationService.GetUsersList();

                lock(InstallerLock)
                {
                    // While the handle is reset, threads waiting on UpdateLock block until the
                    // finally block sets it again, including on early returns and exceptions.
                    m_UpdateLock.Reset();
                    // This pause happens while InstallerLock is held, so every other install or
                    // uninstall waits at least half a second.
                    Thread.Sleep(500);
                    try
                    {
                        // Passing true keeps the data directory and does not call UserRemoved, so
                        // the old users stay in m_AllUsers until RemoveApplicationUsers below.
                        if(!UninstallApplication(applicationGuid, true))
                        {
                            return UpdateApplicationResultType.Failed;
                        }

                        // After Uninstall the application will be not longer in the list, so we use the name of the current application
                        if(string.IsNullOrEmpty(InstallApplication(applicationPackageFile, updatedByUser, new Guid(applicationGuid), application.UniqueApplicationName, true)))
                        {
                            return UpdateApplicationResultType.Failed;
                        }
                    }
                    catch(Exception e)
                    {
                        AppTracer.WriteLine(e);
                        return UpdateApplicationResultType.Failed;
                    }
                    finally
                    {
                        m_UpdateLock.Set();
                    }
                }

                // Removal has to come before adding. AddApplicationUsers uses Dictionary.Add,
                // which throws on an id that is still present, and the reinstalled application
                // normally has the same users.
                RemoveApplicationUsers(users);
                AddApplicationUsers(GetApplication(applicationGuid));

                // The name comes from the old instance and is the same one passed to the
                // reinstall.
                AppTracer.WriteLineInformation("AppUpdated", application.UniqueApplicationName, updatedByUser);
                return UpdateApplicationResultType.Succeeded;
            }

            return UpdateApplicationResultType.ApplicationNotExists;
        }

        /// <summary>
        ///     Uninstalls an application.
        /// </summary>
        /// <param name="applicationGuid">GUID of the application to uninstall.</param>
        /// <param name="deleteConfigDirectoryOnly">Delete only the directory containing the configuration files or delete also the data files, users and an end point session persiswtence path info.</param>
        public bool UninstallApplication(string applicationGuid, bool deleteConfigDirectoryOnly = false)
        {
            lock(InstallerLock)
            {
                var applicationToRemove = GetApplication(applicationGuid);
                if(applicationToRemove == null)
                {
                    return false;
                }

                var uniqueApplicationname = applicationToRemove.UniqueApplicationName;

                try
                {
                    string persistencePath = null;
                    lock(m_Applications)
                    {
                        // The persistence path is read before removal and used only in the
                        // config-only branch below, because the data directory is kept there.
                        var application = m_Applications[applicationGuid];
                        if(application != null)
                            persistencePath = application.EndPointAccessService.EndPointSessionPersistencePath;

                        // The application is removed from the dictionary before it is disposed, so
                        // lookups no longer return it during disposal.
                        m_Applications.Remove(applicationGuid);
                    }

                    // Only a full uninstall notifies UserRemoved. On update, UpdateApplication
                    // handles the old user ids itself.
                    if(!deleteConfigDirectoryOnly)
                    {
                        // Notify AppUserManager that a user has been removed
                        foreach(var user in applicationToRemove.RegistrationService.GetUsersList())
                        {
                            UserRemoved(user);
                        }
                    }

                    applicationToRemove.Dispose();
                    Directory.Delete(applicationToRemove.AppConfigDirectory, true);

                    if(!deleteConfigDirectoryOnly)
                    {
                        Directory.Delete(applicationToRemove.AppDataDirectory, true);
                    }
                    else
                    {
                        if(!string.IsNullOrEmpty(persistencePath) && Directory.Exists(persistencePath))
                            Directory.Delete(persistencePath, true);
                    }

                    AppTracer.WriteLineInformation("AppUninstalled", uniqueApplicationname, null);
                }
                catch(Exception)
                {
                    // By this point the application may already be out of the dictionary and
                    // disposed. False is returned without PropertyChanged being raised.
                    return false;
                }

                // Raised only after a successful uninstall, still under InstallerLock.
                OnPropertyChanged(nameof(ApplicationsCount));
                return true;
            }
        }

        /// <summary>
        ///     Gets the next user id.
        /// </summary>
        /// <returns>The next user id.</returns>
        public int GetNextUserId()
        {
            lock(m_LastUserIdLockObject)
            {
                // The new id is persisted and saved before it is returned, all under the lock.
                // Concurrent callers get distinct ids, for example 41 becomes 42 and 42 is stored.
                m_LastUserId++;
                CoreServices.SettingsManager.SetSettingValue(ServiceSettings.General.LastUserId, m_LastUserId);
                CoreServices.SettingsManager.Save();
                return m_LastUserId;
            }
        }

        /// <summary>
        ///     To be called by an <see cref="ApplicationService" /> instance if a user was added.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <exception cref="ArgumentNullException">user is null.</exception>
        public void UserAdded(User user)
        {
            if(user == null)
                throw new ArgumentNullException(nameof(user));

            lock(m_AllUsers)
            {
                // Dictionary.Add throws ArgumentException on a duplicate UserId. In that case no
                // change notification is raised.
                m_AllUsers.Add(user.UserId, user);
            }

            OnPropertyChanged(nameof(AllUsersCount));
        }

        /// <summary>
        ///     To be called by an <see cref="ApplicationService" /> instance if a user was removed.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <exception cref="ArgumentNullException">user is null.</exception>
        public void UserRemoved(User user)
        {
            if(user == null)
                throw new ArgumentNullException(nameof(user));

            lock(m_AllUsers)
            {
                // Removing an unknown id does nothing, but AllUsersCount is still reported as
                // changed.
                m_AllUsers.Remove(user.UserId);
            }

            OnPropertyChanged(nameof(AllUsersCount));
        }

        /// <summary>
        ///     Loads all installed applications.
        /// </summary>
        private void LoadApplications()
        {
            // Starts from the value persisted in settings. Afterwards the field holds at least
            // the highest UserId among loaded applications, and never less than 0.
            m_LastUserId = Math.Max(0, CoreServices.SettingsManager.GetSettingValue<int>(ServiceSettings.General.LastUserId));
            try
            {
                if(Directory.Exists(m_ApplicationsDataDirectory))
                {
                    foreach(var directory in Directory.GetDirectories(m_ApplicationsDataDirectory))
                    {
                        try
                        {
                            var name = Path.GetFileName(directory);
                            // A folder name that is empty or not a GUID throws, and the outer
                            // catch skips that folder.
                            if(string.IsNullOrEmpty(name))
                                throw new NotSupportedException();

                            var guid = new Guid(name);
                            var configDirectory = Path.Combine(m_ApplicationsConfigDirectory, name);
                            try
                            {
                                // A data directory without a matching config directory is deleted
                                // together with its user data. This also happens to an application
                                // whose update reinstall failed.
                                if(!Directory.Exists(configDirectory))
                                {
                                    // Clear corrupt application
                                    Directory.Delete(directory, true);
                                    continue;
                                }
                            }
                            catch(Exception)
                            {
                                // If the check or the delete fails, the folder is skipped and left
                                // in place.
                                continue;
                            }

                            var application = new ApplicationService(
                                configDirectory,
                                directory,
                                m_EndPointAdapterService,
                                guid,
                                this,
                                null,
                                null);

                            // Added before its users are read. A duplicate UserId from another
                            // application throws at the Add below, which leaves this application
                            // loaded but skips its remaining users.
                            m_Applications.Add(name, application);

                            foreach(var user in application.RegistrationService.GetUsersList())
                            {
                                m_AllUsers.Add(user.UserId, user);
                                if(m_LastUserId < user.UserId)
                                    m_LastUserId = user.UserId;
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
            catch(Exception)
            {
            }

            // Both notifications are raised even when the directory could not be read at all.
            OnPropertyChanged(nameof(ApplicationsCount));
            OnPropertyChanged(nameof(AllUsersCount));
        }

        /// <summary>
        /// Gets a <see cref="ApplicationInfoData"/> instance with informations of the application from a .appx package file.
        /// </summary>
        /// <param name="packageFile">The package file.</param>
        /// <returns>The <see cref="ApplicationInfoData"/> instance or null.</returns>
        internal static ApplicationInfoData GetApplicationInfoDataFromPackage(string packageFile)
        {
            if(packageFile == null)
                throw new ArgumentNullException(nameof(packageFile));

            if(string.IsNullOrEmpty(packageFile))
                return null;

            var extractDirecory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Extraction happens outside the try, so exceptions from it reach the caller and no
            // cleanup runs for them. Only failures while reading the info file return null.
            ZipFile.ExtractToDirectory(packageFile, extractDirecory);

            try
            {
                var applicationInfoDataFile = Path.Combine(extractDirecory, "ApplicationInfoData.xml");
                var fileDirectory = extractDirecory;
                if(!File.Exists(applicationInfoDataFile))
                {
                    var directories = Directory.GetDirectories(extractDirecory);
                    if(directories.Length == 1)
                        fileDirectory = directories[0];
                }

                return PackageDataFilePersistence.GetApplicationInfoDataFromFile(fileDirectory);
            }
            catch(Exception)
            {
                return null;
            }
            finally
            {
                try
                {
                    // After a successful extraction the temp folder is removed on every path. A
                    // failed delete is ignored.
                    Directory.Delete(extractDirecory, true);
                }
                catch(Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        ///     Called when if changes happens.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on the calling thread, which can be a pool thread or a thread
            // holding InstallerLock.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Adds all users of an instalzed AppUserManager.
        /// </summary>
        /// <param name="application">The application.</param>
        private void AddApplicationUsers(ApplicationService application)
        {
            lock(m_AllUsers)
            {
                // Dictionary.Add throws on an id that is already registered. m_LastUserId is kept
                // at least as high as the largest added id, so GetNextUserId does not hand it out
                // again.
                foreach(var user in application.RegistrationService.GetUsersList())
                {
                    m_AllUsers.Add(user.UserId, user);
                    if(m_LastUserId < user.UserId)
                        m_LastUserId = user.UserId;
                }
            }
        }

        /// <summary>
        ///     Removes all users of an instalzed AppUserManager.
        /// </summary>
        /// <param name="application">The application.</param>
        private void RemoveApplicationUsers(ApplicationService application)
        {
            // The inner overload takes the same lock again, which is allowed because the lock is
            // reentrant.
            lock(m_AllUsers)
            {
                if(application.RegistrationService != null)
                {
                    RemoveApplicationUsers(application.RegistrationService.GetUsersList());
                }
            }
        }

        /// <summary>
        ///     Removes an enumerable list of users.
        /// </summary>
        /// <param name="users">The users.</param>
        private void RemoveApplicationUsers(IEnumerable<User> users)
        {
            lock(m_AllUsers)
            {
                foreach(var user in users)
                {
                    m_AllUsers.Remove(user.UserId);
                }
            }
        }

        /// <summary>
        ///     Occurs when if changes happens.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
