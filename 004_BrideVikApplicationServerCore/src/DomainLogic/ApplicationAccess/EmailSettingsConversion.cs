/*
 * Extension methods map configuration data objects for message emails onto the EmailSettings and
 * EmailRecipient types used by email notification. ToEmailSettings copies the scalar fields one by
 * one and turns each recipient through ConvertToEmailRecipient.
 */
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    static class EmailSettingsConversion
    {
        public static EmailSettings ToEmailSettings(this MessageEmailsSettingsData messageEmailsSettingsData)
        {
            // ToArray makes the recipient list eager, so every recipient is converted right here;
            // a null EmailRecipients makes Select throw ArgumentNullException, and a null argument
            // throws when its first property is read.
            return new EmailSettings
            {
                SmtpHost = messageEmailsSettingsData.SmtpHost,
                SmtpPort = messageEmailsSettingsData.SmtpPort,
                SmtpIsSslEnabled = messageEmailsSettingsData.SmtpIsSslEnabled,
                SmtpUserName = messageEmailsSettingsData.SmtpUserName,
                SmtpPassword = messageEmailsSettingsData.SmtpPassword,

                SenderEmailAddress = messageEmailsSettingsData.SenderEmailAddress,
                EmailSubject = messageEmailsSettingsData.EmailSubject,
                MessageLanguageId = messageEmailsSettingsData.MessageLanguageId,
                EmailRecipients = messageEmailsSettingsData.EmailRecipients
                    .Select(a => ConvertToEmailRecipient(a))
                    .ToArray()
            };
        }

        /// <summary>
        /// Copies only the address and role, so two recipient data objects give two separate
        /// EmailRecipient instances.
        /// </summary>
        public static EmailRecipient ConvertToEmailRecipient(this MessageEmailRecipientData messageEmailRecipientData)
        {
            return new EmailRecipient
            {
                EmailAddress = messageEmailRecipientData.EmailAddress,
                UserRole = messageEmailRecipientData.UserRole
            };
        }
    }
}
