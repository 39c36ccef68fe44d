using BrideVik.Settings;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// The App Manager's own settings in Settings.xml under the data path.
    /// </summary>
    public static class UiSettings
    {
        public static readonly WindowSettings Window = new WindowSettings("Window");

        public static class General
        {
            private const string Group = "General";

            /// <summary>Empty: the language of the system.</summary>
            public static readonly SettingDescription<string> LanguageId = new SettingDescription<string>(Group, "LanguageId");

            /// <summary>Empty until the first start finished; then the version of that start.</summary>
            public static readonly SettingDescription<string> LastStartupVersion = new SettingDescription<string>(Group, "LastStartupVersion");

            public static readonly SettingDescription<int> MaxLogEntriesInView = new SettingDescription<int>(Group, "MaxLogEntriesInView", 1000);

            /// <summary>Gateway name of the trial licence taken on this machine; a trial is given once.</summary>
            public static readonly SettingDescription<string> TrialLicenseGatewayName = new SettingDescription<string>(Group, "TrialLicenseGatewayName");
        }
    }
}
