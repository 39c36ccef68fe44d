/*
 * Entry point to diagnosis: root objects by type and optional name, flags for configured features,
 * the error log manager, and an overall error status check.
 */
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public interface IDiagnosisAccess
    {
        IDiagnosisObject GetRootObject(DiagnosisObjectType entityType, string name);

        void SetFeatureConfigured(ConfiguredFeatureTypes featureType);

        ConfiguredFeatureTypes GetConfiguredFeatures();

        DiagnosisErrorLogItemManager ErrorLogItemManager { get; }

        bool HasErrorStatus();
    }
}
