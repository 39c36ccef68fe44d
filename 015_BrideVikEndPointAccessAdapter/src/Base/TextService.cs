/*
 * Loads UI texts from XML resources embedded in this assembly into one dictionary per language and
 * serves them by a "section.name" id. Missing texts fall back to English and then to a "<id>"
 * marker. Init builds the single instance from a list of language files and must run before
 * Instance is read; each call replaces the instance and reloads all texts. GetUiText uses
 * CurrentUiLanguageCode, which starts as "en".
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BrideVik.EndPointAccessAdapter.Base
{
    /// <summary>
    /// Helper zum Laden von Sprachtexten aus XML-Dateien
    /// </summary>
    public sealed class LanguageFileInfo
    {
        internal LanguageFileInfo(string langCode, string xmlResourceName)
        {
            LangCode = langCode;
            XmlResourceName = xmlResourceName;
        }

        public string LangCode { get; }

        public string XmlResourceName { get; }
    }

    /// <summary>
    /// Lightweight-Lösung um Sprach-Texte aus XML-Dateien laden zu können
    /// </summary>
    public sealed class TextService
    {
        private static readonly object LockObject = new object();

        private static TextService _instance;

        /// <summary>
        /// Maps a language code to that language's text ids and texts; filled by LoadTexts from the
        /// constructor.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _allTexts;


        private TextService(LanguageFileInfo[] infos)
        {
            if (infos == null)
            {
                throw new ArgumentNullException(nameof(infos));
            }

            _allTexts = new Dictionary<string, Dictionary<string, string>>();

            LoadTexts(infos);

            // Initialisiert eine statische Sprache
            CurrentUiLanguageCode = "en";
        }


        /// <summary>
        /// Replaces any earlier instance. DataPointAddressSupport reads its messages through
        /// Instance, so this must run before those messages are needed.
        /// </summary>
        public static void Init(LanguageFileInfo[] infos)
        {
            _instance = new TextService(infos);
        }


        public static TextService Instance
        {
            get
            {
                if (_instance == null)
                    throw new NotSupportedException("_instance is null. Init must be called before usage.");

                return _instance;
            }
        }



        public string CurrentUiLanguageCode { get; set; }


        public string GetUiText(string textId)
        {
            return GetText(CurrentUiLanguageCode, textId);
        }


        /// <summary>
        /// Looks the id up in the language named by the first two characters of langCode after
        /// lowercasing and trimming, so " DE-de" gives "de". A missing language, a missing id or an
        /// empty text falls back to the "en" set, and an id missing there too returns "&lt;id&gt;".
        /// A null or empty langCode returns null without any lookup.
        /// </summary>
        public string GetText(string langCode, string textId)
        {
            string result = null;

            if ( ! string.IsNullOrEmpty(langCode))
            {
                // Ermitteln des Satzes
                _allTexts.TryGetValue(langCode.ToLowerInvariant().Trim().Substring(0,2), out Dictionary<string, string> language);

                // Satz gefunden?
                language?.TryGetValue(textId, out result);

                // Text wurde nicht gefunden?
                if (string.IsNullOrEmpty(result))
                {
                    if (!_allTexts["en"].TryGetValue(textId, out result))
                    {
                        // Text wurde nicht gefunden
                        return "<" + textId + ">";
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// For each file, reads the resource named "&lt;assembly name&gt;.&lt;XmlResourceName&gt;"
        /// and stores every child of every root child under the id "&lt;section name&gt;.&lt;value
        /// name&gt;" with its value attribute. Within one language a repeated id keeps the last
        /// text, while two files with the same LangCode make Add throw. Lookups use two lowercase
        /// letters, so LangCode has to be given in that form to be found.
        /// </summary>
        private void LoadTexts(LanguageFileInfo[] infos)
        {
            _allTexts.Clear();

            foreach (LanguageFileInfo info in infos)
            {
                System.Reflection.Assembly thisExecutingAssembly = typeof(TextService).Assembly;


                string assemblyName = thisExecutingAssembly.GetName().Name;


                string resourceName = assemblyName + "." + info.XmlResourceName;



                using (System.IO.Stream stream = thisExecutingAssembly.GetManifestResourceStream(resourceName))
                {
                    using (var xmlReader = GetXmlReaderWithoutComments(stream))
                    {
                        XDocument xmlDocument = XDocument.Load(xmlReader);

                        var newLanguageDictionary = new Dictionary<string, string>();

                        // Language 
                        _allTexts.Add(info.LangCode, newLanguageDictionary);

                        // Sections
                        foreach (XElement sectionElement in xmlDocument.Root.Elements())
                        {
                            string sectionName = sectionElement.Attribute("name")?.Value;

                            // Values
                            foreach (XElement valueElement in sectionElement.Elements())
                            {
                                string valueName = valueElement.Attribute("name")?.Value;
                                string valueText = valueElement.Attribute("value")?.Value;

                                string textId = sectionName + "." + valueName;

                                newLanguageDictionary[textId] = valueText;
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// For each text of every language other than English, writes to the debug output either
        /// the id or a missing marker, depending on whether the English set has that id.
        /// </summary>
        private void ListMissingTexts()
        {
            // Go through all languages
            foreach (var language in _allTexts)
            {
                // Go through all texts per language
                foreach (var localText in language.Value)
                {
                    // Check all OTHER languages, if they have theso text id's
                    foreach (var otherLanguage in _allTexts)
                    {
                        if (otherLanguage.Key != language.Key)
                        {
                            otherLanguage.Value.TryGetValue(localText.Key, out string localValue);

                            // Show missing texts of the english language
                            if (otherLanguage.Key.ToLowerInvariant() == "en")
                            {
                                System.Diagnostics.Debug.Print("Text: " + (localValue == null ? "*** MISSING ***" : localText.Key));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pairs the "de" and "en" codes with their resource names, in the form Init takes.
        /// </summary>
        private static IEnumerable<LanguageFileInfo> GetLanguageInfos()
        {
            return new LanguageFileInfo[]
            {
                new LanguageFileInfo( "de", "_TextService.Sql-de-de.xml"), 
                new LanguageFileInfo( "en", "_TextService.Sql-en-us.xml")
            };
        }




        private static System.Xml.XmlReader GetXmlReaderWithoutComments(System.IO.Stream stream)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();

            // Die Option IgnoreWhitespace gibt an, dass Leer-, Format- und Zeilenvorschubzeichen übersprungen werden.
            settings.IgnoreWhitespace = true;

            // Die Option IgnoreComments besagt, dass Kommentare ignoriert werden.
            settings.IgnoreComments = true;

            return System.Xml.XmlReader.Create(stream, settings);
        }
    }
}
