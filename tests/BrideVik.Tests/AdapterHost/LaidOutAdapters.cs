using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BrideVik.EndPointAdapter;
using Xunit;

namespace BrideVik.Tests.AdapterHost
{
    /// <summary>
    /// The "EndPoint Adapters" folder the build lays out beside the service exe
    /// (004/bin/&lt;Configuration&gt;/EndPoint Adapters/&lt;folder&gt;), and adapters loaded from it the way the service does.
    /// </summary>
    internal static class LaidOutAdapters
    {
        public static readonly string Folder = Locate();

        private static string Locate([CallerFilePath] string thisFile = "")
        {
#if DEBUG
            const string configuration = "Debug";
#else
            const string configuration = "Release";
#endif
            var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", ".."));
            return Path.Combine(root, "004_BrideVikApplicationServerCore", "bin", configuration, "EndPoint Adapters");
        }

        /// <summary>
        /// Loads the adapter with the given GUID through <paramref name="service"/>, asserting it is installed.
        /// </summary>
        public static LoadedEndPointAdapter Load(EndPointAdapterService service, string adapterGuid)
        {
            var installed = service.AvailableAdapters.Single(a => Guid.Parse(a.AdapterDescription.AdapterGuid) == Guid.Parse(adapterGuid));
            var loaded = service.GetLoadedEndPointAdapter(installed.AdapterDescription, null);
            Assert.Equal(EndPointAdapterAvailabilityType.Installed, loaded.Availability);
            return loaded;
        }
    }
}
