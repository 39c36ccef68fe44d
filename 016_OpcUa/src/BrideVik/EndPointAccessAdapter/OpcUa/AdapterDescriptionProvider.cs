/*
 * Builds a new, fixed description of the OPC UA adapter on each call. It holds an identifier,
 * display names, German and English descriptions, the adapter version from
 * AssemblyInfoConstants.CurrentVersion and the interface version from Constants.InterfaceVersion.
 * It also names OpcUaAdapter as the type the host creates, a documentation reference and a final
 * numeric setting. Both version strings must parse as System.Version, or the Version constructor
 * throws.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            return new EndPointAdapterDescription(
                "{5B0E2C71-8F3A-4D6B-9C2E-41A7D3F0B6E8}",
                "Northwind Automation AG",
                "OPC UA Adapter",
                "OpcUa",
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für OPC UA Server"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for OPC UA servers")
                },
                new Version(AssemblyInfoConstants.CurrentVersion),
                new Version(Constants.InterfaceVersion),
                typeof(OpcUaAdapter),
                "https://docs.example/SoftwareDocumentationFile?name=OpcUa",
                60);
        }
    }
}
