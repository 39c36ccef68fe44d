using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    /// <summary>
    /// Provides the meta descriptor for ZalroVio endpoint adapter.
    /// </summary>
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        /// <summary>
        /// Gets the static adapter description
        /// </summary>
        public EndPointAdapterDescription GetAdapterDescription()
        {
            // The object id identifies this adapter and should stay fixed. minimumIntervalInMs
            // sets the smallest allowed polling interval.
            return new EndPointAdapterDescription(
                objectId: "{AADA0337-6008-4561-9DD7-A69CB2A63177}",
                producer: "Example Controls Ltd",
                name: "ZalroVio Ethernet Adapter",
                connectCheckAddress: "ZalroVio",
                languageTexts: new EndPointAdapterLanguageText[]
                {
                    new EndPointAdapterLanguageText(
                        language: "de",
                        text: "Endpunkt-Adapter für ZalroVio Steuerungen"),
                    new EndPointAdapterLanguageText(
                        language: "en",
                        text: "Endpoint adapter for ZalroVio controllers")
                },
                version: new Version("3.2.0.0"),
                serviceModelVersion: new Version("1.8.0.0"),
                adapterServiceType: typeof(ZalroVioAdapter),
                softwareDocument: "https://docs.example/SoftwareDocumentationFile?name=ZalroVio",
                minimumIntervalInMs: 40);
        }
    }
}
