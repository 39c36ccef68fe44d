namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// A name/value row of a unit; a row with a value only spans the unit's width.
    /// </summary>
    public sealed class CommunicationUnitProperty
    {
        public CommunicationUnitProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public CommunicationUnitProperty(string value, bool isWithBullet)
        {
            Value = value;
            IsWithBullet = isWithBullet;
        }

        public string Name { get; }

        public string Value { get; }

        public bool IsWithBullet { get; }
    }
}
