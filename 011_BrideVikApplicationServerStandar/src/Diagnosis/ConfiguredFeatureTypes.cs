using System;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [Flags]
    public enum ConfiguredFeatureTypes
    {
        /// <summary>
        /// DataPointRecordings is zero, so it cannot be tested as a flag.
        /// </summary>
        DataPointRecordings = 0,
        Messages = 1,
        Scripts = 2,
        TriggerActions = 4,
        DataPointConnections = 8,
    }
}
