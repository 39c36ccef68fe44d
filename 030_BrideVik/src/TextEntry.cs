namespace BrideVik
{
    /// <summary>
    /// One translated text of a language, with the group it was loaded from.
    /// </summary>
    public sealed class TextEntry
    {
        public TextEntry(string group, string id, string value)
        {
            Group = group;
            Id = id;
            Value = value;
        }

        public string Group { get; }
        public string Id { get; }
        public string Value { get; }
    }
}
