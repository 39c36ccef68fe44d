using System.Reflection;

namespace BrideVik
{
    /// <summary>
    /// Where the texts of one language come from: an embedded resource of an assembly or a file.
    /// </summary>
    public sealed class TextLanguageSource
    {
        public TextLanguageSource(TextLanguages language, string sourceName, TextLanguageSourceType sourceType, Assembly assembly = null)
        {
            Language = language;
            SourceName = sourceName;
            SourceType = sourceType;
            Assembly = assembly;
        }

        public TextLanguages Language { get; }
        public string SourceName { get; }
        public TextLanguageSourceType SourceType { get; }
        public Assembly Assembly { get; }
    }
}
