/*
 * Immutable holders that pair decoded license fields, and an application's data with its license
 * data.
 */
namespace BrideVik.App.Base
{
    /// <summary>
    /// Filled by ApplicationSigningV1.GetLicenseData. Either field may be null when its signed
    /// property was missing.
    /// </summary>
    public class ApplicationLicenseData
    {
        public string Licensee { get; }

        public string ApplicationName { get; }

        public ApplicationLicenseData(string licensee, string applicationName)
        {
            Licensee = licensee;
            ApplicationName = applicationName;
        }
    }

    public class InstalledDirectApplicationData
    {
        public DirectApplicationData Data { get; }

        public ApplicationLicenseData LicenseData { get; }

        public InstalledDirectApplicationData(DirectApplicationData data, ApplicationLicenseData licenseData)
        {
            Data = data;
            LicenseData = licenseData;
        }
    }
}
