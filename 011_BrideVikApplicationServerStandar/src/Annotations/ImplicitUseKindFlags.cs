/*
 * Bit flags for kinds of implicit use; Default combines Access, Assign and
 * InstantiatedWithFixedConstructorSignature into the value 7.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
