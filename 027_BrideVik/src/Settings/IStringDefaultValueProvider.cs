namespace BrideVik.Settings
{
    /// <summary>
    /// Supplies the default value of a setting as the text it is stored as.
    /// </summary>
    public interface IStringDefaultValueProvider
    {
        string DefaultValueAsString { get; }
    }
}
