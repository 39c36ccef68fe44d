/*
 * Supplies the text sources of this assembly: one German and one English XML file, both read as
 * embedded resources.
 */
using System.Collections.Generic;

namespace BrideVik.ApplicationServer.Standard
{
    public static class ApplicationServerStandardUtilities
    {
        /// <summary>
        /// The texts of this assembly (message columns and states, e-mail notification), embedded per
        /// language.
        /// </summary>
        public static IEnumerable<TextLanguageSource> GetTextLanguageSources()
        {
            // The sources look up their resource names in the assembly holding this class, so
            // those files must be embedded there.
            var assembly = typeof(ApplicationServerStandardUtilities).Assembly;
            return new[]
            {
                new TextLanguageSource(TextLanguages.German, "_TextService.ApplicationServerStandard-de-de.xml", TextLanguageSourceType.EmbeddedResource, assembly),
                new TextLanguageSource(TextLanguages.English, "_TextService.ApplicationServerStandard-en-us.xml", TextLanguageSourceType.EmbeddedResource, assembly),
            };
        }
    }
}
