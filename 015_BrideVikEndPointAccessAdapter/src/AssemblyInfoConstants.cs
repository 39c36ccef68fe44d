// Version information for the current version of the developed assemblies.
// Needs to be matched with the assembly/file version of the installed files.
internal static class AssemblyInfoConstants
{
	/// <summary>
	/// This must match the assembly and file version of the installed files.
	/// </summary>
	public const string CurrentVersion = "3.2.0.0";

	public const string CopyrightYear = "2026";
}
