/*
 * Supplies the fixed description of the Modbus endpoint adapter: its identifier, names, German and
 * English descriptions, version numbers, and ModbusAdapter as the type that implements it.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
    {
        /// <summary>
        /// Builds a new description object on each call; the arguments follow the order given by
        /// the inline labels.
        /// </summary>
        public EndPointAdapterDescription GetAdapterDescription()
        {
            return new EndPointAdapterDescription(
                // GUID
                "{9D8135F9-DF47-47C4-A77A-073EF948D820}",
                // AuthorName
                "Northwind Automation AG",
                // AdapterName
                "Modbus Adapter",
                // ProtocolName
                "Modbus",
                // Description
                new[]
                {
                    new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für Modbus Schnittstellen (seriell und TCP)"),
                    new EndPointAdapterLanguageText("en", "Endpoint adapter for Modbus interfaces (serial and TCP)")
                },
                // AdapterVersion
                new Version("3.2.0.0"),
                // NeededAdapterProvideFramework
                new Version("1.8.0.0"),
                // AdapterImplementationType
                typeof(ModbusAdapter),
                // OnlineHelpLink
                "https://docs.example/SoftwareDocumentationFile?name=Modbus", 20);
        }
    }
}
