/*
 * Resolves text ids to texts in a selected language, handing out one shared MultiLanguageText per
 * id so that a language switch updates every object already given out. The constructor merges
 * TextLanguageSource items with the same language id into one TextLanguageInfo, then picks a start
 * language. GetText creates and caches a MultiLanguageText on first request and fills it from the
 * current language's dictionary. SetLanguage swaps that dictionary, refreshes every cached object
 * and raises PropertyChanged through the support object's BeginInvoke. m_LockObject guards the
 * shared dictionaries, and the static helpers use UiInstance, so it must be set before they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BrideVik
{
    /// <summary>
    /// Translates text ids to language specific texts.
    /// </summary>
    public sealed class TextService : ITextService, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Texts of the current language, assigned in SetLanguage; while it is null,
        /// UpdateMultiLanguageText leaves a text's value unchanged.
        /// </summary>
        private Dictionary<string, TextEntry> m_CurrentTexts;
        private Dictionary<string, TextLanguageInfo> m_LanguageInfos;
        /// <summary>
        /// Cache keyed by text id; no entry is removed in this class, so repeated GetText calls for
        /// one id return the same object for the life of the service.
        /// </summary>
        private readonly Dictionary<string, MultiLanguageText> m_MultiLanguageTexts = new Dictionary<string, MultiLanguageText>();
        /// <summary>
        /// Volatile so that the unlocked comparison at the start of SetLanguage reads the latest
        /// value written by another thread.
        /// </summary>
        private volatile TextLanguageInfo m_CurrentLanguageInfo;
        private readonly object m_LockObject = new object();
        private readonly ITextServiceSupport m_TextServiceSupport;
        #endregion
        #region ITextService implementation
        public static ITextService UiInstance { get; private set; }
        public string DateFormat
        {
            get
            {
                lock (m_LockObject)
                {
                    return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                }
            }
        }
        public string GetUiString(string textId, params object[] parameters)
        {
            return GetFormattedString(GetText(textId).Text, parameters);
        }
        public static string GetUiInstanceString(string textId, params object[] parameters)
        {
            return GetFormattedString(UiInstance.GetText(textId).Text, parameters);
        }
        public static string GetUiInstanceStringInBrackets(string textId, params object[] parameters)
        {
            return "<" + GetUiInstanceString(textId, parameters) + ">";
        }
        /// <summary>
        /// Without parameters the text is returned verbatim, so braces in it need no escaping. With
        /// parameters, "Count {0}" and 5 give "Count 5", while "{1}" with a single argument throws
        /// FormatException, which is caught and turned into the prefixed text.
        /// </summary>
        public static string GetFormattedString(string text, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
                return text;

            try
            {
                return string.Format(CultureInfo.CurrentCulture, text, parameters);
            }
            catch (Exception)
            {
                return "FORMAT ERROR: " + text; // At least indicate a format error for easier debugging
            }
        }
        public string GetUiStringByLanguage(string preferredLanguage, string textId, params object[] parameters)
        {
            // Reads the language's Texts directly and bypasses the cache, so no MultiLanguageText
            // is created or marked missing here; an unknown language id falls back to the current
            // language.
            TextLanguageInfo languageInfo = GetLanguageById(preferredLanguage);
            if (languageInfo == null)
                languageInfo = m_CurrentLanguageInfo;

            languageInfo.Texts.TryGetValue(textId, out TextEntry textEntry);

            if (textEntry != null)
                return GetFormattedString(textEntry.Value, parameters);
            else
                return MultiLanguageText.GetTextNotFoundText(textId);
        }
        public static IMultiLanguageText GetUiText(string textId)
        {
            return UiInstance.GetText(textId);
        }
        public string TimeFormat
        {
            get
            {
                lock (m_LockObject)
                {
                    return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                }
            }
        }
        public string TimeFormatWithSeconds
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            }
        }
        public string DateTimeFormat
        {
            get 
            {
                lock (m_LockObject)
                {
                    // DateFormat and TimeFormat take the same lock again; Monitor locks are
                    // reentrant, so this nested acquisition on one thread does not block.
                    return DateFormat + " " + TimeFormat;
                }
            }
        }
        public string DateTimeFormatWithSeconds
        {
            get 
            {
                lock (m_LockObject)
                {
                    return DateFormat + " " + TimeFormatWithSeconds;
                }
            }
        }
        public IEnumerable<TextLanguageInfo> LanguageInfos
        {
            get
            {
                lock (m_LockObject)
                {
                    // The lock covers only fetching the Values reference; callers enumerate the
                    // live collection after the lock is released.
                    return m_LanguageInfos.Values;
                }
            }
        }
        public TextLanguageInfo CurrentLanguage
        {
            get
            {
                lock (m_LockObject)
                {
                    return m_CurrentLanguageInfo;
                }
            }
            set
            {
                // The switch is only queued, so reading CurrentLanguage right after setting it can
                // still return the previous language.
                m_TextServiceSupport.BeginInvoke(new Action(() =>
                {
                    SetLanguage(value, false);
                }));
            }
        }
        #endregion
        #region Constructor
        public static void CreateUiInstance(ITextServiceSupport textServiceSupport, IEnumerable<TextLanguageSource> sources, string initialLanguageId = null)
        {
            UiInstance = new TextService(textServiceSupport, sources, initialLanguageId, true);
        }
        public TextService(ITextServiceSupport textServiceSupport, IEnumerable<TextLanguageSource> sources, string initialLanguageId = null, bool instanceForUi = false)
        {
            if (textServiceSupport == null)
                throw new ArgumentNullException("textServiceSupport");
            if (sources == null)
                throw new ArgumentNullException("sources");

            if (instanceForUi)
                UiInstance = this;

            m_LanguageInfos = new Dictionary<string, TextLanguageInfo>();
            // Several sources with the same Language.Id are merged into one TextLanguageInfo
            // through AddSource, in the order they are enumerated.
            foreach (TextLanguageSource source in sources)
            {
                if (!m_LanguageInfos.TryGetValue(source.Language.Id, out TextLanguageInfo languageInfo))
                {
                    languageInfo = new TextLanguageInfo(textServiceSupport, source.Language, null);
                    m_LanguageInfos.Add(languageInfo.Id, languageInfo);
                }
                languageInfo.AddSource(source);
            }

            // Must be assigned before SetLanguage, because SetLanguage ends in OnPropertyChanged,
            // which calls BeginInvoke on this object. With no sources at all, GetDefaultLanguage
            // ends in First() on an empty collection and throws InvalidOperationException.
            m_TextServiceSupport = textServiceSupport;
            SetLanguage(GetDefaultLanguage(initialLanguageId), false); // Has to be done after the initialization above
        }
        #endregion
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Private utility methods

        private void VerifyTextEntries(IEnumerable<TextLanguageInfo> languageInfos)
        {
            List<TextLanguageInfo> infos = languageInfos.ToList();
            // Every language after the first is compared with the first; with zero or one language
            // the loop body never runs, so First() is never called on an empty list.
            foreach (TextLanguageInfo first in infos.Skip(1))
            {
                CompareTextLanguageInfos(infos.First(), first);
            }
        }

        private void CompareTextLanguageInfos(TextLanguageInfo first, TextLanguageInfo second)
        {
            StringBuilder sb = new StringBuilder();
            bool differenceFound = false;
            // Checks both directions, so an id present in only one of the two languages is found
            // whichever side it is on.
            foreach (TextEntry text in first.Texts.Values.ToList())
            {
                if (!second.Texts.ContainsKey(text.Id))
                {
                    sb.AppendLine(text.Id + " missing in " + second.NativeName);
                    differenceFound = true;
                }
            }
            foreach (TextEntry text in second.Texts.Values.ToList())
            {
                if (!first.Texts.ContainsKey(text.Id))
                {
                    sb.AppendLine(text.Id + " missing in " + first.NativeName);
                    differenceFound = true;
                }
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Switch to the language with the specified <paramref name="id"/>.
        /// </summary>
        /// <param name="id">Unique language ID, e.g. de-DE or sv-SE</param>
        public void SetCurrentLanguageById(string id)
        {
            // Null or empty ids throw, but an id that matches no language leaves the language
            // unchanged without error. Unlike the CurrentLanguage setter, the switch runs
            // synchronously on the calling thread.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            TextLanguageInfo newLanguage = GetLanguageById(id);

            if (newLanguage != null)
                SetLanguage(newLanguage, false);
        }

        /// <summary>
        /// Returns the first language where Id is equal to <paramref name="id"/>, or null if no such language exists.
        /// </summary>
        /// <param name="id">Uniquie language ID, e.g. de-DE or sv-SE</param>
        public TextLanguageInfo GetLanguageById(string id)
        {
            // Matching is a case-insensitive full match first, then a match on the first two
            // characters. For example, "de-AT" with only "de-DE" loaded fails the full match and
            // succeeds on "de".
            lock (m_LockObject)
            {
                if (string.IsNullOrEmpty(id))
                    return null;

                // Try full string match first  ignore case
                TextLanguageInfo languageInfo = LanguageInfos.FirstOrDefault(x => x.Id.ToLower() == id.ToLower());
                if (languageInfo == null && id.Length >= 2)
                {
                    // If not found try first 2 char
                    languageInfo = LanguageInfos.FirstOrDefault(x => x.Id.Substring(0, 2).ToLower() == id.Substring(0, 2).ToLower());
                }
                return languageInfo;
            }
        }

        /// <summary>
        /// The first request for an id creates the object and fills it from the current language;
        /// later requests return that same instance. A null or empty id yields null.
        /// </summary>
        public IMultiLanguageText GetText(string textId)
        {
            lock (m_LockObject)
            {
                if (string.IsNullOrEmpty(textId))
                    return null;

                MultiLanguageText multi = null;

                lock (this)
                {
                    if (!m_MultiLanguageTexts.TryGetValue(textId, out multi))
                    {
                        multi = new MultiLanguageText(textId);
                        m_MultiLanguageTexts.Add(textId, multi);
                        UpdateMultiLanguageText(multi);
                    }
                }

                return multi;
            }
        }

        public string GetTextId(IMultiLanguageText text)
        {
            MultiLanguageText multitext = text as MultiLanguageText;
            if (multitext != null)
                return multitext.Id;
            else
                return null;
        }

        public bool IsTextMissing(IMultiLanguageText multiLanguageText)
        {
            MultiLanguageText multi = multiLanguageText as MultiLanguageText;
            // Only MultiLanguageText instances carry a missing flag; any other implementation
            // reports false.
            if (multi != null)
                return multi.IsMissing;
            else
                return false;
        }

        public void RefreshAsync()
        {
            // The whole refresh runs through BeginInvoke. Between clearing m_CurrentLanguageInfo
            // and SetLanguage, other threads reading CurrentLanguage get null. First() throws if
            // no language still has exactly the previous id.
            m_TextServiceSupport.BeginInvoke(new Action(() =>
            {
                TextLanguageInfo newCurrentLanguage = null;
                lock (m_LockObject)
                {
                    string currentLanguangeId = m_CurrentLanguageInfo.Id;
                    m_CurrentLanguageInfo = null;
                    newCurrentLanguage = LanguageInfos.First(x => x.Id == currentLanguangeId);
                }
                OnPropertyChanged("LanguageInfos");
                // forceRefresh makes SetLanguage re-read every cached text even though the
                // language object itself is unchanged.
                SetLanguage(newCurrentLanguage, true);
            }));
        }
        #endregion
        #region Private utility methods

        private void UpdateMultiLanguageText(MultiLanguageText text)
        {
            bool propertyChange = false;
            string newValue = null;
            lock (m_LockObject)
            {
                // Values are read under the lock. An id absent from the current language gets the
                // placeholder from GetTextNotFoundText and is flagged as missing.
                if (m_CurrentTexts != null)
                {
                    propertyChange = true;
                    if (!m_CurrentTexts.TryGetValue(text.Id, out TextEntry entry))
                    {
                        // No text for value, set default text
                        newValue = MultiLanguageText.GetTextNotFoundText(text.Id);
                        text.IsMissing = true;
                    }
                    else
                    {
                        newValue = entry.Value;
                    }
                }
            }

            // Update outside lock
            if (propertyChange)
                text.Text = newValue;
        }

        private void SetLanguage(TextLanguageInfo languageInfo, bool forceRefresh)
        {
            // Skips all work when the language is unchanged, unless a refresh is forced.
            if (m_CurrentLanguageInfo != languageInfo || forceRefresh)
            {
                lock (m_LockObject)
                {
                    // A language not in LanguageInfos, including null, leaves the current language
                    // and dictionary as they were, yet the cached texts are still re-read and
                    // CurrentLanguage is still announced.
                    if (LanguageInfos.Contains(languageInfo))
                    {
                        m_CurrentLanguageInfo = languageInfo;
                        m_CurrentTexts = languageInfo.Texts;
                    }
                }

                List<MultiLanguageText> multiLanguageTexts = null;
                lock (m_LockObject)
                {
                    // The cache is copied under the lock so the loop below runs on a snapshot
                    // while each update takes the lock again on its own.
                    multiLanguageTexts = m_MultiLanguageTexts.Values.ToList();
                }
                foreach (MultiLanguageText multiLanguageText in multiLanguageTexts)
                {
                    UpdateMultiLanguageText(multiLanguageText);
                }
                OnPropertyChanged("CurrentLanguage");
            }
        }

        private void OnPropertyChanged(string name)
        {
            // The event is raised later through the support object, not on the calling thread.
            // Copying the handler into temp keeps the null check and the call on the same delegate
            // if a subscriber detaches in between.
            m_TextServiceSupport.BeginInvoke(new Action(() =>
            {
                PropertyChangedEventHandler temp = PropertyChanged;
                if (temp != null)
                    temp(this, new PropertyChangedEventArgs(name));
            }));
        }

        #region Default language

        private TextLanguageInfo GetDefaultLanguage(string initialLanguage)
        {
            // The fallback order is the initial id, then the current UI culture name, then
            // "en-us", then the first loaded language. For example, with no initial id, UI culture
            // "sv-FI" and "sv-SE" and "en-US" loaded, "sv-FI" has no exact match and its prefix
            // "sv" selects "sv-SE".
            string windowsLanguage = CultureInfo.CurrentUICulture.Name; // May return language-COUNTRY, e.g. sv-SE or de-DE
            const string defaultLanguage = "en-us";
            TextLanguageInfo result = string.IsNullOrEmpty(initialLanguage) ? null : FindLanguage(initialLanguage);
            if (result == null)
                result = FindLanguage(windowsLanguage);
            if (result == null)
                result = FindLanguage(defaultLanguage);
            if (result == null)
                result = m_LanguageInfos.Values.First();
            return result;
        }

        private TextLanguageInfo FindLanguage(string languageId)
        {
            // An ordinal case-insensitive exact match comes first. Otherwise, the first loaded id
            // starting with the request's first two characters is taken, so "en" or "en-GB" both
            // find "en-US".
            TextLanguageInfo result = m_LanguageInfos.Values.FirstOrDefault(x => string.Compare(languageId, x.Id, StringComparison.OrdinalIgnoreCase) == 0);
            if (result == null && languageId.Length >= 2)
            {
                languageId = languageId.Substring(0, 2); // Only use first two chars (i.e. language code, and not country code)
                result = m_LanguageInfos.Values.FirstOrDefault(x => x.Id.StartsWith(languageId, StringComparison.OrdinalIgnoreCase));
            }
            return result;
        }
        #endregion
        #endregion
    }
}
