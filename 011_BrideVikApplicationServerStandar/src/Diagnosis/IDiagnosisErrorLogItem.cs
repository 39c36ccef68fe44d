/*
 * One logged diagnosis error, identified by Id, pointing at an object type, an optional object
 * name and a property id; ConfirmedOn is nullable, unlike OccurredOn.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public interface IDiagnosisErrorLogItem
    {
        long Id { get; }

        DiagnosisObjectType ObjectType { get; }

        [CanBeNull]
        string ObjectName { get; }

        [PublicAPI]
        int ErrorPropertyId { get; }

        DateTime OccurredOn { get; }

        DateTime? ConfirmedOn { get; }

        [NotNull]
        string DetailedErrorText { get; }
    }
}
