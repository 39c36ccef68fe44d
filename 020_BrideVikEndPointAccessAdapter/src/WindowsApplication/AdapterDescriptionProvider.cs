using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            // A new description object is built on every call; nothing is cached.
            return new EndPointAdapterDescription(
                "{8E4D2B6A-1C3F-4A5E-9B7D-0F2E4C6A8B1D}",
                "Northwind Automation AG",
                "Windows Application Adapter",
                "WindowsApplication",
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für Windows-Anwendungen mit der WindowsApplication-Bibliothek"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for Windows applications using the WindowsApplication library")
                },
                new Version(3, 2, 0, 0),
                new Version(Constants.InterfaceVersion),
                typeof(WindowsApplicationAdapter),
                "https://docs.example/SoftwareDocumentationFile?name=WindowsApplication",
                110);
        }
    }
}
