/*
 * Returns the fixed registration record for the Beckhoff adapter. It holds an identifier, vendor
 * and display names, and German and English descriptions. It also holds the current version from
 * AssemblyInfoConstants, a second fixed version, and the BeckhoffAdapter type to create.
 */
using System.Collections.Generic;

using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Beckhoff
{
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        public EndPointAdapterDescription GetAdapterDescription()
        {
            return new EndPointAdapterDescription(
                "{A97082D4-BF67-4439-819F-3DA0C61CEBC7}",
                "CalvaTec AG",
                "Beckhoff ADS Adapter",
                "Beckhoff",
                new List<EndPointAdapterLanguageText> {
                  new("de", "Endpunkt-Adapter für Beckhoff-Steuerungen"),
                  new("en", "Endpoint adapter for Beckhoff controllers")
                },
                new System.Version(AssemblyInfoConstants.CurrentVersion),
                new System.Version("1.8.0.0"),
                typeof(BeckhoffAdapter),
                "https://www.calvatec.com/SoftwareDocumentationFile?name=Beckhoff",
                60);
        }
    }
}
