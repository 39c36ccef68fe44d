/*
 * Returns the fixed description of the Logix adapter, naming ControlLogixAdapter as the type the
 * host creates.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ControlLogix
{
    /// <summary>
    /// Supplies the host with the adapter's identity, descriptions, versions and implementing type.
    /// </summary>
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            return new EndPointAdapterDescription(
                "{1834ECC4-E6D3-4925-96F6-F5EC31E08271}",
                "Northwind Automation AG",
                "ControlLogix Adapter",
                "ControlLogix",
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für Logix-Steuerungen (EtherNet/IP)"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for Logix controllers (EtherNet/IP)")
                },
                new Version("3.2.0.0"),
                new Version("1.8.0.0"),
                typeof(ControlLogixAdapter),
                "https://docs.example/SoftwareDocumentationFile?name=ControlLogix", 70);
        }
    }
}
