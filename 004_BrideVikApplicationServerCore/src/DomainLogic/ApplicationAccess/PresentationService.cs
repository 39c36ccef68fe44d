using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.AppUpgraders;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Holds one application's presentation data, loaded from the package and upgraded to the
    /// current interface version, and the user sessions: a device must register its session with the
    /// install date of the presentation it holds, and while that date differs from the installed one
    /// its data is out of date.
    /// </summary>
    public sealed class PresentationService : IDisposable
    {
        private readonly Version m_Version;
        private readonly Dictionary<int, DateTime> m_SessionInstalledOnByUserId = new Dictionary<int, DateTime>();

        public PresentationService(string appConfigDirectory, DateTime installedOn, Version version, AccessControlData accessControlData,
                                   GlobalScriptsData globalScriptsData, RegistrationService registrationService)
        {
            if (appConfigDirectory == null) throw new ArgumentNullException(nameof(appConfigDirectory));

            m_Version = version ?? new Version(0, 0, 0, 0);

            var presentationData = PackageDataFilePersistence.GetPresentationDataFromFile(appConfigDirectory);
            if (PresentationDataUpgrader.Upgrade(presentationData) == PresentationDataUpgradeResult.UpgradeError)
            {
                AppTracer.WriteLine("Upgrading the presentation data in " + appConfigDirectory + " failed");
            }

            presentationData.InstalledOn = installedOn;
            presentationData.Version = m_Version.ToString();
            presentationData.AccessControlData = accessControlData;
            presentationData.GlobalScripts = globalScriptsData;
            PresentationData = presentationData;
        }

        public PresentationData PresentationData { get; }

        public string GetVersion()
        {
            return m_Version.ToString();
        }

        /// <summary>
        /// Notes which presentation the user's device holds and tells it the interface version, its
        /// language and its role.
        /// </summary>
        public RegisterUserSessionResult RegisterUserSession(User user, DateTime applicationInstalledOn)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));

            lock (m_SessionInstalledOnByUserId)
            {
                m_SessionInstalledOnByUserId[user.UserId] = applicationInstalledOn;
            }

            return new RegisterUserSessionResult
            {
                PresentationUpdateInformation = IsPresentationDataUpdateRequired(user) ? new PresentationUpdateInformation() : null,
                AppManagerInterfaceVersion = PresentationData.AppManagerInterfaceVersion,
                UserLanguageId = user.Language,
                UserRole = user.UserRoleName
            };
        }

        /// <summary>
        /// True while the user has no session or the session's presentation is not the installed one.
        /// The dates are compared in UTC to the second, since they pass through XML.
        /// </summary>
        public bool IsPresentationDataUpdateRequired(User user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));

            DateTime sessionInstalledOn;
            lock (m_SessionInstalledOnByUserId)
            {
                if (!m_SessionInstalledOnByUserId.TryGetValue(user.UserId, out sessionInstalledOn))
                    return true;
            }

            return Math.Abs((sessionInstalledOn.ToUniversalTime() - PresentationData.InstalledOn.ToUniversalTime()).TotalSeconds) >= 1;
        }

        public LanguageInfo[] GetSupportedLanguages()
        {
            return (PresentationData.LanguageTexts ?? new LanguageTextData[0])
                .Select(a => new LanguageInfo { LanguageId = a.LanguageId, LanguageName = a.LanguageName })
                .ToArray();
        }

        public bool IsLocalUserManagementActivated()
        {
            return PresentationData.UserDisplayConfiguration?.IsLocalUserManagementEnabled == true;
        }

        public void Dispose()
        {
            lock (m_SessionInstalledOnByUserId)
            {
                m_SessionInstalledOnByUserId.Clear();
            }
        }
    }
}
