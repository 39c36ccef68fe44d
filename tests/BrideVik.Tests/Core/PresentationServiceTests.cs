using System;
using System.IO;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class PresentationServiceTests : IDisposable
    {
        private readonly string m_Directory = Path.Combine(Path.GetTempPath(), "presentation-" + Guid.NewGuid().ToString("N"));

        public PresentationServiceTests()
        {
            Directory.CreateDirectory(m_Directory);
            PackageDataFilePersistence.SaveToDirectory(new PresentationData
            {
                AppManagerInterfaceVersion = "1.35.0.0",
                Views = new ViewDescription[0],
                LanguageTexts = new[]
                {
                    new LanguageTextData { LanguageId = "en-US", LanguageName = "English", Texts = new TextDescription[0] },
                    new LanguageTextData { LanguageId = "de-DE", LanguageName = "Deutsch", Texts = new TextDescription[0] }
                }
            }, m_Directory);
        }

        public void Dispose()
        {
            Directory.Delete(m_Directory, true);
        }

        [Fact]
        public void LoadsAndUpgradesThePackagesPresentationData()
        {
            var installedOn = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            using (var service = new PresentationService(m_Directory, installedOn, new Version(1, 2, 3, 4), new AccessControlData(), new GlobalScriptsData(), null))
            {
                Assert.True(Version.Parse(service.PresentationData.AppManagerInterfaceVersion) >= new Version(1, 40));
                // InstalledOn comes from the constructor argument, not from the saved file.
                Assert.Equal(installedOn, service.PresentationData.InstalledOn);
                Assert.Equal("1.2.3.4", service.GetVersion());
                // Languages keep the order they were saved in.
                Assert.Equal(new[] { "en-US", "de-DE" }, Array.ConvertAll(service.GetSupportedLanguages(), a => a.LanguageId));
            }
        }

        [Fact]
        public void SessionWithAnotherInstallDateNeedsAnUpdate()
        {
            var installedOn = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var user = new User { UserId = 7, UserName = "Panel1", Language = "de-DE", UserRoleName = "Operator" };
            using (var service = new PresentationService(m_Directory, installedOn, new Version(1, 0), new AccessControlData(), new GlobalScriptsData(), null))
            {
                // Before any session is registered, the user needs an update.
                Assert.True(service.IsPresentationDataUpdateRequired(user));

                // A session that reports an install date one day off still needs an update; its
                // result carries the user's role name.
                var result = service.RegisterUserSession(user, installedOn.AddDays(-1));
                Assert.True(service.IsPresentationDataUpdateRequired(user));
                Assert.Equal("Operator", result.UserRole);

                // The same instant given as local time counts as a match, so the check compares
                // instants rather than the DateTime Kind.
                service.RegisterUserSession(user, installedOn.ToLocalTime());
                Assert.False(service.IsPresentationDataUpdateRequired(user));
            }
        }
    }
}
