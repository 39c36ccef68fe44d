/*
 * Supplies the access adapter, diagnosis access and data storage together; the adapter name is
 * marked obsolete.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    internal interface IManagedEndPointAccessContext
    {
        IEndPointAccessAdapter EndPointAccessAdapter { get; }

        IDiagnosisAccess DiagnosisAccess { get; }

        IEndPointDataStorage DataStorage { get; }

        /// <summary>
        /// used only for messages
        /// </summary>
        [Obsolete("HasAdapter")]
        string AdapterName { get; }
    }
}
