/*
 * Keeps a registry of top-level diagnosis objects keyed by type and name, creating each one the
 * first time it is asked for, and reports whether any of them shows an error. It also collects
 * configured feature flags by OR-ing each new flag into one value, and exposes a single error log
 * item manager created with the instance. The root dictionary is guarded by a lock on itself,
 * while the feature flags are guarded by a lock on the instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public sealed class DiagnosisAccess: IDiagnosisAccess
    {
        private readonly Dictionary<DiagnosisObjectId, DiagnosisObject> m_RootDiagnosisObjects;
        private volatile ConfiguredFeatureTypes m_ConfiguredFeatureTypes;
        private readonly DiagnosisErrorLogItemManager m_LogItemManager;

        public DiagnosisAccess()
        {
            m_RootDiagnosisObjects = new Dictionary<DiagnosisObjectId, DiagnosisObject>();
            m_LogItemManager = new DiagnosisErrorLogItemManager();
        }

        public IDiagnosisObject GetRootObject(DiagnosisObjectType entityType, string name)
        {
            var entityId = new DiagnosisObjectId(entityType, name);
            // Lookup and insert share one lock, so two callers asking for the same type and name
            // at once receive the same object.
            lock (m_RootDiagnosisObjects)
            {
                if (!m_RootDiagnosisObjects.TryGetValue(entityId, out var entityObject))
                {
                    entityObject = new DiagnosisObject(entityId);
                    m_RootDiagnosisObjects.Add(entityId, entityObject);
                }

                return entityObject;
            }
        }

        public bool HasErrorStatus()
        {
            lock (m_RootDiagnosisObjects)
            {
                // ToArray runs every root's HasErrorStatus check while the lock is held, and only
                // then does Any test the results.
                return m_RootDiagnosisObjects.Values.Select(a => a.HasErrorStatus()).ToArray().Any(a => a);
            }
        }

        public void SetFeatureConfigured(ConfiguredFeatureTypes featureType)
        {
            lock (this)
            {
                // Flags only accumulate here: for example, setting A and then B leaves A|B, and
                // nothing in this class clears them.
                m_ConfiguredFeatureTypes |= featureType;
            }
        }

        public ConfiguredFeatureTypes GetConfiguredFeatures()
        {
            lock (this)
            {
                return m_ConfiguredFeatureTypes;
            }
        }

        public DiagnosisErrorLogItemManager ErrorLogItemManager => m_LogItemManager;
    }
}
