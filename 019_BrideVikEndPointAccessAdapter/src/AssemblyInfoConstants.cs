// Constants that are built into every product:

// Current product version
internal static class AssemblyInfoConstants
{
    /// <summary>
    /// Constants compiled into every product assembly.
    /// </summary>
    public const string CopyrightYear = "2026";
    public const string CurrentVersion = "3.2.0.0";
}
