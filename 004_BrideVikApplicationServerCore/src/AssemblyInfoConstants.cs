internal static class AssemblyInfoConstants
{
  /// <summary>
  /// App start year of current copyright year.
  /// </summary>
  public const string CopyrightYear = "2026";

  /// <summary>
  /// Four dot-separated numeric parts: major, minor, build, revision.
  /// </summary>
  public const string CurrentVersion = "3.2.0.0";
}
