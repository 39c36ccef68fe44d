/*
 * Holds one language's id and native name, copied from a TextLanguages when it is built, plus a
 * text dictionary that grows with each AddSource call. Each call hands that same dictionary, with
 * the source's name, type and assembly, to the support object, which does the loading and merging.
 */
using System;
using System.Collections.Generic;

namespace BrideVik
{
    /// <summary>
    /// The texts of one language, merged from all its sources; on a duplicate id the source added
    /// first wins.
    /// </summary>
    public sealed class TextLanguageInfo
    {
        private readonly ITextServiceSupport m_TextServiceSupport;
        private readonly string m_AlternativeRootResourceName;

        public TextLanguageInfo(ITextServiceSupport textServiceSupport, TextLanguages language, string alternativeRootResourceName)
        {
            if (language == null)
                throw new ArgumentNullException(nameof(language));
            m_TextServiceSupport = textServiceSupport ?? throw new ArgumentNullException(nameof(textServiceSupport));
            // This value may be null, and it is passed unchanged to every AddEntries call.
            m_AlternativeRootResourceName = alternativeRootResourceName;
            Id = language.Id;
            NativeName = language.NativeName;
        }

        public string Id { get; }
        public string NativeName { get; }
        public Dictionary<string, TextEntry> Texts { get; } = new Dictionary<string, TextEntry>();

        public void AddSource(TextLanguageSource source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            m_TextServiceSupport.AddEntries(Texts, source.SourceName, source.SourceType, source.Assembly, m_AlternativeRootResourceName);
        }

        public override string ToString()
        {
            // Returns the native name, e.g. "Deutsch" for TextLanguages.German.
            return NativeName;
        }
    }
}
