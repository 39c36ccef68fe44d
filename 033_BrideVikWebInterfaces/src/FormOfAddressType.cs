namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// This defines form of address, e.g. from a person. It is used for example
    /// in letters addressed to those persons.
    /// </summary>
    public enum FormOfAddressType
    {
        /// <summary>
        /// Unknown is the last value, not the default; a zeroed record reads as Mr.
        /// </summary>
        Mr = 0,
        Mrs = 1,
        Unknown = 2
    }
}
