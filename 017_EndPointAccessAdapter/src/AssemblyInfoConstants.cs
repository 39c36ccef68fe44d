/// <summary>
/// A class for managing constant assembly information like version or compatible TIA version.
/// </summary>
internal static class AssemblyInfoConstants
{
    /// <summary>
    /// The copyright year.
    /// </summary>
    public const string CopyrightYear = "2026";

    /// <summary>
    /// The assembly version as string.
    /// </summary>
    public const string CurrentVersion = "3.2.0.0";
}
