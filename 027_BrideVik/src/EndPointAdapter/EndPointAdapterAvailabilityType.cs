namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Whether an end point adapter could be loaded, and if not, why.
    /// </summary>
    public enum EndPointAdapterAvailabilityType
    {
        Installed,
        AdapterNotFound,
        AdapterNotLoadable,
        ApplicationRestartRequired,
        AdapterRequiresNewerEnvironment,
        NewerAdapterRequired
    }
}
