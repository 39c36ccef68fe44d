internal static class AssemblyInfoConstants
{
  /// <summary>
  /// Same value as InternalConstants.AssemblyVersion; both are set by hand.
  /// </summary>
  public const string CopyrightYear = "2026";
  public const string CurrentVersion = "3.2.0.0";
}
