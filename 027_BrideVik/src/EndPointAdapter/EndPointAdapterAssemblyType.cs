namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// How an adapter assembly was found: a plain assembly, or one signed with the expected public key token.
    /// </summary>
    public enum EndPointAdapterAssemblyType
    {
        Default,
        StrongNamedAssembly
    }
}
