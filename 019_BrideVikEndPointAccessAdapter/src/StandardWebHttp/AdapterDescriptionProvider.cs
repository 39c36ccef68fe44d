/*
 * Builds a new, fixed description of the web adapter on each call. It holds an identifier, display
 * names, German and English descriptions, the adapter version from
 * AssemblyInfoConstants.CurrentVersion and the interface version from Constants.InterfaceVersion.
 * It also names StandardWebHttpAdapter as the type the host creates, a documentation reference and
 * a final numeric setting. Both versions must be valid System.Version text.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            return new EndPointAdapterDescription(
                "{C3F1A9D2-6B4E-4F0A-8E7D-2A5B9C1D3E4F}",
                "Northwind Automation AG",
                "Standard Web HTTP Adapter",
                "StandardWebHttp",
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für Web-Server (HTTP und HTTPS)"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for web servers (HTTP and HTTPS)")
                },
                new Version(AssemblyInfoConstants.CurrentVersion),
                new Version(Constants.InterfaceVersion),
                typeof(StandardWebHttpAdapter),
                "https://docs.example/SoftwareDocumentationFile?name=StandardWebHttp",
                100);
        }
    }
}
