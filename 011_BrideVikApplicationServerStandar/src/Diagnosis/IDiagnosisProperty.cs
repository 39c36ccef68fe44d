/*
 * One diagnosis property with its id and modification time; its Value may be null.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public interface IDiagnosisProperty
    {
        DateTime ModifiedOn { get; }

        int PropertyId { get; }

        [CanBeNull] 
        object Value { get; }
    }
}
