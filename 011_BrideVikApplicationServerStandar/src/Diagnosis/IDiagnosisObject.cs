/*
 * A node in the diagnosis tree. It holds timestamped property values keyed by integer ids, which
 * callers such as TriggerDiagnosisHelper get by casting enum members to int, and optional child
 * objects looked up by DiagnosisObjectId.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public interface IDiagnosisObject
    {
        DiagnosisObjectId Id { get; }

        void SetPropertyValue(int propertyId, DateTime timeStamp, object value);

        object GetPropertyValueOrNull(int propertyId);

        IDiagnosisProperty GetPropertyOrNull(int propertyId);

        IEnumerable<IDiagnosisProperty> GetProperties();

        bool HasChildren { get; }

        IEnumerable<IDiagnosisObject> GetChildren();

        IDiagnosisObject GetChild(DiagnosisObjectId childId);

        void Clear();
    }
}
