namespace BrideVik
{
    /// <summary>
    /// The languages texts are written in, by id (culture name) and native name.
    /// </summary>
    public sealed class TextLanguages
    {
        public static TextLanguages English { get; } = new TextLanguages("en-US", "English");
        public static TextLanguages German { get; } = new TextLanguages("de-DE", "Deutsch");

        public TextLanguages(string id, string nativeName)
        {
            Id = id;
            NativeName = nativeName;
        }

        public string Id { get; }
        public string NativeName { get; }
    }
}
