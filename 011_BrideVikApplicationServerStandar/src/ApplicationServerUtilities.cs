using System;

namespace BrideVik.ApplicationServer.Standard
{
    /// <summary>
    /// The interface version of app configurations this server writes; the upgraders stamp it and
    /// newer apps are refused.
    /// </summary>
    public static class ApplicationServerUtilities
    {
        public static Version AppManagerInterfaceVersion { get; } = new Version(1, 40, 0, 0);

        public static string AppManagerInterfaceVersionAsString => AppManagerInterfaceVersion.ToString();
    }
}
