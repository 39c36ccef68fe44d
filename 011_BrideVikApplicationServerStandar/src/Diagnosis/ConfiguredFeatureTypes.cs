/*
 * Bit flags for configured features; DataPointRecordings is declared first but holds the highest
 * bit, 16.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [Flags]
    public enum ConfiguredFeatureTypes
    {
        DataPointRecordings = 16,
        Messages = 1,
        Scripts = 2,
        TriggerActions = 4,
        DataPointConnections = 8,
    }
}
