/*
 * Checks the adapter host end to end against the adapters on disk. The service lists each
 * installed adapter with its descriptor. Asking it for a loaded adapter by description reports an
 * availability that depends on the GUID and the interface version asked for. The Modbus adapter
 * serves as the sample.
 */
using System;
using System.IO;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAdapter;
using Xunit;

namespace BrideVik.Tests.AdapterHost
{
    /// <summary>
    /// Runs the adapter host over the "EndPoint Adapters" folder the build lays out beside the
    /// service exe (here with the Modbus adapter).
    /// </summary>
    public class EndPointAdapterServiceTests
    {
        /// <summary>
        /// Builds a description that keeps the name and adapter version of d but takes a chosen
        /// GUID and interface version, so one installed adapter can be asked for under mismatching
        /// terms.
        /// </summary>
        private static EndPointAdapterPackageDescriptionData CopyOf(EndPointAdapterPackageDescriptionData d, string guid, Version interfaceVersion) =>
            new EndPointAdapterPackageDescriptionData { AdapterGuid = guid, Name = d.Name, AdapterVersion = d.AdapterVersion, InterfaceVersion = interfaceVersion };

        [Fact]
        public void AdapterIsFoundByItsDescriptorAndLoadedWhenTheVersionsFit()
        {
            using (var service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false))
            {
                var installed = service.AvailableAdapters.Single(a => Path.GetFileName(a.Directory) == "Modbus");
                var description = installed.AdapterDescription;
                Assert.EndsWith("BrideVik.EndPointAccessAdapter.Modbus.dll", description.AssemblyName);

                var loaded = service.GetLoadedEndPointAdapter(description, null);
                Assert.Equal(EndPointAdapterAvailabilityType.Installed, loaded.Availability);
                Assert.NotNull(loaded.CreateEndPointAccessAdapter());

                // Asking for one minor interface version above the installed one, e.g. 2.4 when
                // 2.3 is installed, must report that a newer adapter is required.
                var newer = new Version(description.InterfaceVersion.Major, description.InterfaceVersion.Minor + 1);
                Assert.Equal(EndPointAdapterAvailabilityType.NewerAdapterRequired,
                    service.GetLoadedEndPointAdapter(CopyOf(description, description.AdapterGuid, newer), null).Availability);
                // A freshly generated GUID matches no installed adapter.
                Assert.Equal(EndPointAdapterAvailabilityType.AdapterNotFound,
                    service.GetLoadedEndPointAdapter(CopyOf(description, Guid.NewGuid().ToString(), description.InterfaceVersion), null).Availability);
            }
        }
    }
}
