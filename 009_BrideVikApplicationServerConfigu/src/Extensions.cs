/*
 * Extends the adapter package description with a language lookup that falls back from the
 * requested language to English and then to the first stored text.
 */
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    /// <summary>
    /// Extension methods
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Get description in a specific language
        /// </summary>
        /// <returns>Description text</returns>
        public static string GetDescription (this EndPointAdapterPackageDescriptionData data, string languageCode)
        {
            // Any null link or an empty text list ends the lookup with a placeholder instead of a
            // text.
            if (data == null || data.MultiLanguageDescription == null ||  data.MultiLanguageDescription.Texts == null || data.MultiLanguageDescription.Texts.Length == 0)
            {
                return "<missing>";
            }

            if (string.IsNullOrEmpty(languageCode))
            {
                languageCode = "en";
            }

            // Only the first two letters count, case-insensitively, so a request for "DE-at"
            // matches a stored "de-DE".
            languageCode = languageCode.Substring(0, 2).ToLowerInvariant ();

            var desiredDescription = data.MultiLanguageDescription.Texts.FirstOrDefault (a => a.LanguageCode.Substring(0, 2).ToLowerInvariant () == languageCode);

            if (desiredDescription == null)
            {
                desiredDescription = data.MultiLanguageDescription.Texts.FirstOrDefault(a => a.LanguageCode.Substring(0, 2).ToLowerInvariant() == "en");
            }

            // With neither the requested language nor English present, the first stored text is
            // returned.
            if (desiredDescription == null)
            {
                desiredDescription = data.MultiLanguageDescription.Texts.First();
            }

            return (desiredDescription.Text);
        }
    }
}
