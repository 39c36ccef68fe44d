/*
 * Describes the application's settings as groups of SettingDescription objects. Each group is a
 * nested class whose properties each wrap one setting, built from two name strings and a value of
 * the setting's type. The static properties of ApplicationSettings are the entry points to these
 * groups. A caller reads a property such as ApplicationSettings.MessageEmails.SmtpPort to get the
 * description for that setting.
 */
using System;
using BrideVik.Settings;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Every static property here is expression-bodied, so each read builds a new group object;
    /// reading ApplicationSettings.General twice yields two distinct instances, and nothing is
    /// cached between calls.
    /// </summary>
    static class ApplicationSettings
    {
        public static GeneralSettings General => new GeneralSettings();

        public static MessageEmailsSettings MessageEmails => new MessageEmailsSettings();

        public static MessageCsvCultureSettings MessageCsvCulture => new MessageCsvCultureSettings();

        public static RecordingCsvCultureSettings RecordingCsvCulture => new RecordingCsvCultureSettings();

        /// <summary>
        /// Both the class and its constructor are internal, so instances can only be created inside
        /// this assembly, normally through ApplicationSettings.General.
        /// </summary>
        internal sealed class GeneralSettings
        {
            public SettingDescription<string> UniqueApplicationName { get; }

            public SettingDescription<DateTime> InstalledOn { get; }

            public SettingDescription<string> InstalledBy { get; }

            public SettingDescription<DateTime> FirstVersionInstalledOn { get; }

            internal GeneralSettings()
            {
                // The key is the literal "ApplicationName" rather than nameof, so renaming this
                // property leaves the key unchanged; the other three use nameof, so renaming them
                // changes the string they pass.
                UniqueApplicationName = new SettingDescription<string>("General", "ApplicationName", null);
                // Date settings pass DateTime.MinValue and string settings pass null as their
                // value.
                InstalledOn = new SettingDescription<DateTime>("General", nameof(InstalledOn), DateTime.MinValue);
                InstalledBy = new SettingDescription<string>("General", nameof(InstalledBy), null);
                FirstVersionInstalledOn = new SettingDescription<DateTime>("General", nameof(FirstVersionInstalledOn), DateTime.MinValue);
            }
        }

        /// <summary>
        /// Auto-property initializers build each description once per MessageEmailsSettings
        /// instance, so repeated reads on the same instance return the same object.
        /// </summary>
        public sealed class MessageEmailsSettings
        {
            /// <summary>
            /// Every setting here passes nameof(MessageEmailsSettings), i.e.
            /// "MessageEmailsSettings", as its first string, so renaming the class changes that
            /// string for all ten.
            /// </summary>
            public SettingDescription<string> SmtpHost { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(SmtpHost), null);

            /// <summary>
            /// The value passed is 587 here and true for SmtpIsSslEnabled.
            /// </summary>
            public SettingDescription<int> SmtpPort { get; } = new SettingDescription<int>(
                nameof(MessageEmailsSettings), nameof(SmtpPort), 587);

            public SettingDescription<bool> SmtpIsSslEnabled { get; } = new SettingDescription<bool>(
                nameof(MessageEmailsSettings), nameof(SmtpIsSslEnabled), true);
            
            public SettingDescription<string> SmtpUserName { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(SmtpUserName), null);

            public SettingDescription<string> SmtpPassword { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(SmtpPassword), null);

            public SettingDescription<string> SenderEmailAddress { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(SenderEmailAddress), null);

            public SettingDescription<string> EmailSubject { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(EmailSubject), null);

            public SettingDescription<string> MessageLanguageId { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(MessageLanguageId), null);

            public SettingDescription<string> EmailAddresses { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(EmailAddresses), null);

            public SettingDescription<string> EmailUserRoles { get; } = new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(EmailUserRoles), null);
        }

        public sealed class MessageCsvCultureSettings
        {
            /// <summary>
            /// Unlike MessageEmailsSettings, these are expression-bodied, so every read creates a
            /// new SettingDescription.
            /// </summary>
            public SettingDescription<string> LanguageId => new SettingDescription<string>(
                nameof(MessageEmailsSettings), nameof(LanguageId), null);

            public SettingDescription<bool> IsLocalCultureEnabled => new SettingDescription<bool>(
                nameof(MessageEmailsSettings), nameof(IsLocalCultureEnabled), true);
        }

        public sealed class RecordingCsvCultureSettings
        {
            /// <summary>
            /// It shares the second string "IsLocalCultureEnabled" with MessageCsvCultureSettings,
            /// and only its first string, "RecordingCsvCultureSettings", tells them apart.
            /// </summary>
            public SettingDescription<bool> IsLocalCultureEnabled => new SettingDescription<bool>(
                nameof(RecordingCsvCultureSettings), nameof(IsLocalCultureEnabled), true);
        }
    }
}
