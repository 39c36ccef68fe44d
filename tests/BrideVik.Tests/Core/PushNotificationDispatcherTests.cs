/*
 * Checks that a message is queued separately for each device user and cleared for each one on its
 * own. Three users are written to a temporary folder, and a registration service loads them from
 * there. A dispatcher built on that registration formats the message from the language texts and
 * keeps it pending until each device confirms it. Each test instance gets its own folder, and
 * Dispose removes it.
 */
using System;
using System.IO;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class PushNotificationDispatcherTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test-class instance keeps repeated runs from sharing user files.
        /// xUnit creates one instance per test.
        /// </summary>
        private readonly string m_Directory = Path.Combine(Path.GetTempPath(), "push-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete removes the folder together with the users file that SaveToFile
            // wrote into it.
            Directory.Delete(m_Directory, true);
        }

        /// <summary>
        /// This is the smallest context the registration service and the dispatcher accept. It
        /// returns fixed strings and nulls, and its user added and removed callbacks do nothing.
        /// </summary>
        private sealed class Context : IApplicationServiceContext
        {
            public string AutoRegistrationPasswordOrNull => null;
            public string GatewayGuid => "guid";
            public SettingValue GatewayOperationModeSettingValue => null;
            public ITextService TextService => null;
            public string GetFullyQulifiedGatewayName() => "domain.gateway";
            public GatewayIdentityInfo GetGatewayIdentityInfo() => null;
            public int GetNextUserId() => 0;
            public void UserAdded(User user) { }
            public void UserRemoved(User user) { }
        }

        [Fact]
        public void NotificationStaysPendingForEachDeviceUntilItConfirms()
        {
            // Two users get Instant and one gets Off. The Off user is the one a later assertion
            // expects to receive nothing.
            UsersPersistence.SaveToFile(new[]
            {
                new User { UserId = 1, UserName = "Panel1", Language = "en-US", PushNotificationLevel = NotificationLevelType.Instant },
                new User { UserId = 2, UserName = "Panel2", Language = "en-US", PushNotificationLevel = NotificationLevelType.Instant },
                new User { UserId = 3, UserName = "Muted", Language = "en-US", PushNotificationLevel = NotificationLevelType.Off }
            }, m_Directory);
            // The single en-US text has a {0} placeholder, and the message's first text parameter
            // fills it.
            var texts = new[] { new LanguageTextData { LanguageId = "en-US", Texts = new[] { new TextDescription { TextId = "T1", DisplayText = "Pressure {0} too high" } } } };
            var message = new MessageData { Id = "M1", TextDescription = new StatusImageLabelTextDescription { TextId = "T1", TextParameters = new[] { new DataPointParameterDescription { DataPoint = "P" } } } };

            using (var registration = new RegistrationService(m_Directory, new Context(), "App", "app-guid", "app-id", new string[0], new DiagnosisAccess()))
            using (var dispatcher = new PushNotificationDispatcher("App", "app-guid", texts, registration, new Context(), new PushNotificationContext(null), null, new DiagnosisAccess()))
            {
                // The last argument supplies the parameter values: "7" replaces {0}, which gives
                // "Pressure 7 too high".
                dispatcher.AddNotification(message, null, MessageLogEventType.Arrived, DateTime.UtcNow, new[] { "7" });

                var pending = Assert.Single(dispatcher.GetPendingNotifications("Panel1"));
                Assert.Equal("Pressure 7 too high", pending.LanguageSpecificMessage.MessageText);
                Assert.Empty(dispatcher.GetPendingNotifications("Muted"));

                // Confirmation counts for one user only. Panel1's entry is removed, but Panel2's
                // copy of the same message stays pending.
                dispatcher.ConfirmUdpReceived(pending.MessageId, "Panel1");
                Assert.Empty(dispatcher.GetPendingNotifications("Panel1"));
                Assert.Single(dispatcher.GetPendingNotifications("Panel2"));
            }
        }
    }
}
