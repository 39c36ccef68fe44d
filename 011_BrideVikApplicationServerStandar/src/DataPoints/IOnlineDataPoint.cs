/*
 * A named data point bound to a managed end point access and a context. StartReading and
 * EndReading mark a read. Results arrive either as an access state with optional error text or as
 * a generic value with a bulk read result.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public interface IOnlineDataPoint
    {
        IManagedEndPointAccess ManagedEndPointAccess { get; }

        DataPointEndPointContext Context { get; }

        string UniqueDataPointName { get; }

        string DataPointName { get; }

        bool HasRequestParameters { get; }

        bool IsReading { get; }

        void StartReading();

        void EndReading();

        AccessState GetAccessState();

        void SetDataPointValue(AccessState accessState, string errorMessage = null);

        void SetGenericDataPointValue(Object valueResult, EndPointOperationResult bulkReadResult);
    }
}
