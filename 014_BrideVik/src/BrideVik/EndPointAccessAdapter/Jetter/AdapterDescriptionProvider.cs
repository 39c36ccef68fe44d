/*
 * Builds a new, fixed adapter description on each call. It holds an identifier, display names, a
 * German and an English description, the adapter version from
 * AssemblyInfoConstants.CurrentVersion, and a literal interface version. It also names
 * JetterAdapter as the type the host creates, a documentation reference and a final numeric
 * setting.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Jetter
{
    /// <summary>
    /// Supplies the host with the adapter's identity, descriptions, versions and implementing type.
    /// </summary>
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            // Every value is passed by position, so the order must follow the
            // EndPointAdapterDescription constructor.
            return new EndPointAdapterDescription(
                "{6CFE8442-E7D5-4E9A-B052-DA73D2BC3E90}",
                "Northwind Automation AG",
                "Jetter Adapter",
                "Jetter",
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für Jetter Steuerungen (Register über Ethernet)"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for Jetter controllers (registers over Ethernet)")
                },
                new Version(AssemblyInfoConstants.CurrentVersion),
                new Version("1.8.0.0"),
                typeof(JetterAdapter),
                "https://docs.example/SoftwareDocumentationFile?name=Jetter", 60);
        }
    }
}
