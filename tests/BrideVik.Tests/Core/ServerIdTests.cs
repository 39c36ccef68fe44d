using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using Xunit;

namespace BrideVik.Tests.Core
{
    /// <summary>
    /// Starts the service core twice on the machine's data folder, the first time without
    /// GlobalSettings.xml (a fresh install); a file already there is put aside and brought back.
    /// The second start stays up for the tests of this collection.
    /// </summary>
    public sealed class CoreServicesFixture : IDisposable
    {
        private readonly string m_SettingsFile = Path.Combine(new EnvironmentService().DataDirectory, "GlobalSettings.xml");
        private readonly string m_Backup;

        public CoreServicesFixture()
        {
            m_Backup = m_SettingsFile + ".tests-" + Guid.NewGuid().ToString("N");
            if (File.Exists(m_SettingsFile))
                File.Move(m_SettingsFile, m_Backup);

            CoreServices.Initialize(CoreServices.InitializationMode.Application);
            FirstStart = ReadIds();
            CoreServices.Shutdown();
            // Shutdown runs once per process; a second start in the same process needs it armed again.
            typeof(CoreServices).GetField("m_IsShutDownFinished", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            CoreServices.Initialize(CoreServices.InitializationMode.Application);
            SecondStart = ReadIds();
        }

        public Tuple<string, string> FirstStart { get; }
        public Tuple<string, string> SecondStart { get; }

        private static Tuple<string, string> ReadIds()
        {
            var settings = CoreServices.CreateGlobalSettingsManager();
            return Tuple.Create(settings.GetSettingValue(ServiceSettings.General.ServerGuid), settings.GetSettingValue(ServiceSettings.General.ServerId));
        }

        public void Dispose()
        {
            CoreServices.Shutdown();
            File.Delete(m_SettingsFile);
            if (File.Exists(m_Backup))
                File.Move(m_Backup, m_SettingsFile);
        }
    }

    [CollectionDefinition("CoreServices", DisableParallelization = true)]
    public class CoreServicesCollection : ICollectionFixture<CoreServicesFixture>
    {
    }

    [Collection("CoreServices")]
    public class ServerIdTests
    {
        private readonly CoreServicesFixture m_Fixture;

        public ServerIdTests(CoreServicesFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public void FirstStartCreatesABase36ServerIdThatTheNextStartKeeps()
        {
            Assert.Matches(new Regex("^[0-9a-z]{6}$"), m_Fixture.FirstStart.Item2);
            Assert.True(Guid.TryParse(m_Fixture.FirstStart.Item1, out _));
            Assert.Equal(m_Fixture.FirstStart, m_Fixture.SecondStart);
        }
    }
}
