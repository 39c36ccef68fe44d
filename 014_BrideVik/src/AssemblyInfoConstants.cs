using System.Reflection;

[assembly: AssemblyCopyright(AssemblyInfoConstants.CopyrightYear + " © IXVIVAN AG, IXVIVAN DorviRix GmbH and IXVIVAN Northwind Ltd")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion(AssemblyInfoConstants.CurrentVersion)]
[assembly: AssemblyFileVersion(AssemblyInfoConstants.CurrentVersion)]

internal static class AssemblyInfoConstants
{
    public const string CopyrightYear = "2026";
    /// <summary>
    /// Both the assembly version and the file version use this value.
    /// </summary>
    public const string CurrentVersion = "3.2.0.0";
}
