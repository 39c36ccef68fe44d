/*
 * Describes one supported language by code, WebLanguage value and English name, all set only by
 * the constructor, whose name argument becomes EnglishName. WebUtilities.GetSupportedLanguages
 * builds these, and lookups match on LanguageCode.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace BrideVik.Web.Interfaces
{
    public class WebLanguageDescription
    {
        public string LanguageCode { get; private set; }
        public WebLanguage WebLanguage { get; private set; }
        public string EnglishName { get; private set; }

        public WebLanguageDescription(string languageCode, WebLanguage webLanguage, string name)
        {
            this.LanguageCode = languageCode;
            this.WebLanguage = webLanguage;
            this.EnglishName = name;
        }
    }
}
