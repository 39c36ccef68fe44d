/*
 * Keeps one application's push notifications in a locked list shared by three paths.
 * AddNotification appends entries with their receiving devices, devices read and confirm entries
 * through GetPendingNotifications and ConfirmUdpReceived, and a timer prunes the list and hands
 * due entries to the portal. The lock guards only the list; portal requests are built outside it
 * and sent on a pool task. Message text is resolved in each device's language when it is read, so
 * one notification can be rendered in several languages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Turns an application's logged messages into push notifications for the registered devices
    /// whose role may see the message and whose push level is not off. Devices pick pending
    /// notifications up and confirm them; a device that has not confirmed after 20 seconds gets the
    /// notification pushed through the portal, when it has a push URI and the server is logged in.
    /// Notifications leave the list once every device confirmed, or after 10 minutes.
    /// </summary>
    public sealed class PushNotificationDispatcher : IDisposable
    {
        /// <summary>
        /// Age is measured from the notification's own UTC time stamp, not from the moment it was
        /// queued.
        /// </summary>
        private static readonly TimeSpan m_MaxAge = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Static, so every dispatcher in the process draws ids from this one counter; the first
        /// notification gets id 1.
        /// </summary>
        private static long m_LastId;

        private readonly string m_ApplicationName;
        private readonly string m_ApplicationGuid;
        private readonly LanguageTextData[] m_LanguageTexts;
        private readonly RegistrationService m_RegistrationService;
        private readonly PushNotificationContext m_PushNotificationContext;
        /// <summary>
        /// Used by caller threads and by the timer callback; every access locks on the list itself.
        /// </summary>
        private readonly List<PushNotification> m_Notifications = new List<PushNotification>();
        private readonly Timer m_Timer;

        public PushNotificationDispatcher(string applicationName, string applicationGuid, LanguageTextData[] languageTexts, RegistrationService registrationService,
                                          IApplicationServiceContext applicationServiceContext, PushNotificationContext pushNotificationContext,
                                          ITextService textService, IDiagnosisAccess diagnosisAccess)
        {
            m_ApplicationName = applicationName;
            m_ApplicationGuid = applicationGuid;
            // A null text table becomes an empty array, so ToAppNotification can search it without
            // null checks; its lookups then yield null and the text falls back to the text id.
            m_LanguageTexts = languageTexts ?? new LanguageTextData[0];
            m_RegistrationService = registrationService ?? throw new ArgumentNullException(nameof(registrationService));
            m_PushNotificationContext = pushNotificationContext ?? throw new ArgumentNullException(nameof(pushNotificationContext));
            // First tick after 5 s, then every 5 s, on a pool thread, so CheckNotifications can
            // run at the same time as device calls.
            m_Timer = new Timer(a => CheckNotifications(), null, 5000, 5000);
        }

        /// <summary>
        /// Queues a notification for a logged message event that is meant for push notifications.
        /// </summary>
        internal void AddNotification(LogMessageEventOccurredEventArgs e)
        {
            // Events not marked as relevant for push are dropped here without a trace.
            if (e.IsPushNotificiationRelevant())
                AddNotification(e.MessageData, e.DedicatedUserOrNull, e.LogType, e.DateTimeUtc, e.RawMessageTextParameters);
        }

        internal void AddNotification(MessageData messageData, string dedicatedUserOrNull, MessageLogEventType logType, DateTime timeStampUtc, IEnumerable<string> rawMessageTextParameters)
        {
            // Interlocked keeps ids distinct even when several applications log at the same
            // moment.
            var notification = new PushNotification(Interlocked.Increment(ref m_LastId), messageData, dedicatedUserOrNull, logType, timeStampUtc, rawMessageTextParameters);
            // Receivers are fixed at creation, so a device that registers later never sees this
            // notification. Distinct lists a device name once, even when several users share it.
            notification.SetUdpNotificationUsers(m_RegistrationService.GetUsersList()
                .Where(a => IsReceiver(a, notification))
                .Select(a => a.GatewayOperatorDeviceName)
                .Distinct());
            notification.ChangePushNotificationStageType(PushNotificationStageType.Send);

            // The entry is added only after its receivers and stage are set, so readers under the
            // lock never see it half built.
            lock (m_Notifications)
            {
                m_Notifications.Add(notification);
            }
        }

        /// <summary>
        /// The notifications the device has not confirmed yet, oldest first, in the device's language.
        /// </summary>
        public AppNotification[] GetPendingNotifications(string deviceName)
        {
            // Looked up outside the lock. An unknown device gives a null language, and
            // ToAppNotification then uses the first language's texts.
            var user = m_RegistrationService.GetUsersList().FirstOrDefault(a => a.GatewayOperatorDeviceName == deviceName);
            lock (m_Notifications)
            {
                // The list keeps insertion order, so the result is oldest first.
                return m_Notifications.Where(a => a.IsReceiveUnconfirmed(deviceName))
                                      .Select(a => ToAppNotification(a, user?.Language))
                                      .ToArray();
            }
        }

        public void ConfirmUdpReceived(long id, string deviceName)
        {
            lock (m_Notifications)
            {
                // An unknown id is ignored, for example when the entry was already pruned.
                m_Notifications.FirstOrDefault(a => a.Id == id)?.ConfirmReceived(deviceName);
            }
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }

        private bool IsReceiver(User user, PushNotification notification)
        {
            // Off and Suspended both exclude the user; otherwise the message id and the user's
            // role decide.
            return user.PushNotificationLevel != NotificationLevelType.Off && user.PushNotificationLevel != NotificationLevelType.Suspended
                   && m_PushNotificationContext.IsPushNotificationAllowed(notification.MessageData.Id, user.UserRoleName);
        }

        private AppNotification ToAppNotification(PushNotification notification, string languageId)
        {
            // Language ids match case-insensitively, so "de" finds "DE". With no match, or with no
            // language, the first text set is used.
            var languageTexts = m_LanguageTexts.FirstOrDefault(a => string.Equals(a.LanguageId, languageId, StringComparison.OrdinalIgnoreCase)) ?? m_LanguageTexts.FirstOrDefault();
            var textDescription = notification.MessageData.TextDescription;
            // With no display text for the id, the raw text id itself becomes the message text.
            var text = languageTexts?.Texts?.FirstOrDefault(a => a.TextId == textDescription?.TextId)?.DisplayText ?? textDescription?.TextId;
            var culture = CultureInfo.InvariantCulture;
            try
            {
                // The culture formats the message parameters. An empty language id, or one .NET
                // does not know, keeps the invariant culture.
                if (!string.IsNullOrEmpty(languageTexts?.LanguageId))
                    culture = CultureInfo.GetCultureInfo(languageTexts.LanguageId);
            }
            catch (CultureNotFoundException)
            {
            }

            return new AppNotification
            {
                MessageId = notification.Id,
                LanguageSpecificMessage = new LanguageSpecificMessage
                {
                    LanguageId = languageTexts?.LanguageId,
                    HeaderText = m_ApplicationName,
                    MessageText = MessageTextUtilities.GetFormattedMessageText(text, notification.RawMessageTextParameters?.ToArray(),
                                                                               textDescription?.TextParameters?.Select(a => a.Format).ToArray(), culture)
                },
                Level = NotificationLevelType.Instant,
                ConfirmationType = NotificationConfirmationType.Received,
                TargetApplicationRuntimeGuid = m_ApplicationGuid,
                TargetApplicationName = m_ApplicationName,
                TargetViewId = notification.MessageData.AffectedViewId
            };
        }

        private void CheckNotifications()
        {
            try
            {
                List<PushNotification> fallbackNotifications;
                lock (m_Notifications)
                {
                    // An entry is dropped when GetReceiveUnconfirmedUsers yields nothing, which
                    // includes entries created with no receivers, or when it is older than 10
                    // minutes. An entry 10 min 1 s old goes even if no device confirmed it.
                    m_Notifications.RemoveAll(a => !a.GetReceiveUnconfirmedUsers().Any() || DateTime.UtcNow - a.TimeStampUtc > m_MaxAge);
                    // Copied to a list so the portal sending below runs without holding the lock.
                    fallbackNotifications = m_Notifications.Where(a => a.IsFallbackSendReady()).ToList();
                }

                foreach (var notification in fallbackNotifications)
                {
                    // The stage is changed before sending, whether or not SendViaPortal gets as
                    // far as a request.
                    notification.ChangePushNotificationStageType(PushNotificationStageType.FallbackSend);
                    SendViaPortal(notification);
                }
            }
            catch (Exception e)
            {
                // Catching everything keeps any exception from escaping the timer callback.
                AppTracer.WriteLine(e);
            }
        }

        private void SendViaPortal(PushNotification notification)
        {
            var loginManager = CoreServices.LoginManager;
            // Without a succeeded server login, nothing is pushed through the portal.
            if (loginManager == null || loginManager.ServerLoginState != Configuration.Interfaces.ServerLoginState.Succeeded)
                return;

            // The UserName values hold the device names given in AddNotification, so they are
            // matched against GatewayOperatorDeviceName.
            var unconfirmedUsers = new HashSet<string>(notification.GetReceiveUnconfirmedUsers().Select(a => a.UserName));
            var users = m_RegistrationService.GetUsersList()
                                             .Where(a => unconfirmedUsers.Contains(a.GatewayOperatorDeviceName) && !string.IsNullOrEmpty(a.PushNotificationUri))
                                             .ToList();
            if (users.Count == 0)
                return;

            loginManager.GetLoginCredentials(out string domainName, out string gatewayName, out string password);
            // Each device with a push URI becomes one receiver. Messages are grouped by language
            // id, and the first one of each language is kept, so devices in "en", "en" and "fr"
            // give two messages.
            var request = new SendNotificationRequest
            {
                DomainName = domainName,
                GatewayName = gatewayName,
                Password = password,
                Receivers = users.Select(a => new NotificationReceiver
                {
                    ClientUri = a.PushNotificationUri,
                    DeviceNotificationType = a.DeviceNotificationType,
                    LanguageId = a.Language,
                    NotificationLevelType = a.PushNotificationLevel
                }).ToArray(),
                LanguageSpecificMessages = users.Select(a => ToAppNotification(notification, a.Language).LanguageSpecificMessage)
                                                .GroupBy(a => a.LanguageId).Select(a => a.First()).ToArray(),
                Level = NotificationLevelType.Instant,
                MessageId = notification.Id,
                TargetApplicationRuntimeGuid = m_ApplicationGuid,
                TargetApplicationName = m_ApplicationName,
                TargetViewId = notification.MessageData.AffectedViewId
            };

            // The timer does not wait for this task. A failure, or cancellation after 30 s, is
            // only traced.
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new NotificationServiceClient(SettingsWebServiceContext.Create()))
                    using (var cancellationTokenSource = new CancellationTokenSource(30000))
                    {
                        await client.SendNotificationAsync(request, cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }
            });
        }
    }
}
