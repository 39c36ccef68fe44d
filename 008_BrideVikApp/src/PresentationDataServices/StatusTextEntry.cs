namespace BrideVik.App.PresentationDataServices
{
    /// <summary>
    /// Represents one status value.
    /// </summary>
    public class StatusTextEntry
    {
        /// <summary>
        /// Constructor for a value corresponding to "None" (not selected).
        /// </summary>
        public StatusTextEntry(string notSetText)
        {
            // Value stays null for the unselected entry.
            IsUnselectedEntry = true;
            DisplayName = notSetText;
        }

        public StatusTextEntry(string value, string displayName, object tag = null)
        {
            Value = value;
            DisplayName = displayName;
            Tag = tag;
        }

        public string Value { get; }

        public string DisplayName { get; }

        public bool IsUnselectedEntry { get; }

        public object Tag { get; }

        /// <summary>
        /// Returns the display name so list controls can show the entry without a template.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
