/*
 * End point access with usage tracking: callers register and release usage objects, and IsUsedBy
 * checks whether one is registered. It also exposes the connection state, a connect call bounded
 * by a timeout in milliseconds, and the diagnosis access used for reporting.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public interface IManagedEndPointAccess : IEndPointAccess, IDataTableEndPointAccess
    {
        DataPointIdentificationType DataPointIdentificationType { get; }

        DataPointContextType DataPointContextType { get; }

        void AddUsage(object usageObject);

        void ReleaseUsage(object usageObject);

        bool IsUsedBy(object usageObject);

        void EnsureAdapterConnected(int timeoutInMilliseconds);

        bool IsConnected();

        EndPointConnectionState GetConnectionState();

        int TimeoutInMilliseconds { get; }

        IDiagnosisAccess DiagnosisAccess { get; }

        /// <summary>
        /// used for messages only
        /// </summary>
        string Name { get; }
    }
}
