/*
 * Defines the payload for sending a notification: a domain, gateway name and password, a list of
 * receivers, shared per-language message texts, a level, a message id, and target application,
 * view and item identifiers. Each receiver carries its own client URI, device type, language,
 * level and custom text. All three classes hold data only.
 */
namespace BrideVik.Web.Interfaces
{
    public class LanguageSpecificMessage
    {
        public string LanguageId { get; set; }
        public string HeaderText { get; set; }
        public string MessageText { get; set; }
    }

    public class NotificationReceiver
    {               
        public string ClientUri { get; set; }
        public DeviceNotificationType DeviceNotificationType { get; set; }
        public string LanguageId { get; set; }
        public NotificationLevelType NotificationLevelType { get; set; }
        public string CustomMessageText { get; set; }
    }   

    public class SendNotificationRequest
    {
        public string DomainName { get; set; }
        public string GatewayName { get; set; }
        public string Password { get; set; }

        public NotificationReceiver[] Receivers { get; set; }

        // Section message text to be used number of times
        public LanguageSpecificMessage[] LanguageSpecificMessages { get; set; }

        public NotificationLevelType Level { get; set; }

        public long MessageId { get; set; }

        public string TargetApplicationRuntimeGuid { get; set; }

        public string TargetApplicationName { get; set; }

        public string TargetViewId { get; set; }

        public string TargetItemId { get; set; }
    }
}
