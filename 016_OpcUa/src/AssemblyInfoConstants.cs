/// <summary>
/// Compile-time constants; any assembly that references them gets the values copied in when it is
/// built.
/// </summary>
internal static class AssemblyInfoConstants
{
    public const string CurrentVersion = "3.2.0.0";
    public const string CopyrightYear = "2026";
}
