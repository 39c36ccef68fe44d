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
            // The adapter GUID identifies this adapter and should stay fixed. sortId
            // sets the adapter's place in the list of adapters.
            return new EndPointAdapterDescription(
                adapterGuid: "{AADA0337-6008-4561-9DD7-A69CB2A63177}",
                publisher: "Example Controls Ltd",
                displayName: "ZalroVio Ethernet Adapter",
                internalName: "ZalroVio",
                description: new EndPointAdapterLanguageText[]
                {
                    new EndPointAdapterLanguageText(
                        language: "de",
                        text: "Endpunkt-Adapter für ZalroVio Steuerungen"),
                    new EndPointAdapterLanguageText(
                        language: "en",
                        text: "Endpoint adapter for ZalroVio controllers")
                },
                adapterVersion: new Version("3.2.0.0"),
                interfaceVersion: new Version("1.8.0.0"),
                adapterType: typeof(ZalroVioAdapter),
                documentationFileUrl: "https://docs.example/SoftwareDocumentationFile?name=ZalroVio",
                sortId: 40);
        }
    }
}
