/*
 * Loads or saves end point data through the adapter passed to each call.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public interface IEndPointDataStorage
    {
        void TryLoad(IEndPointAccessAdapter adapter);

        void TrySave(IEndPointAccessAdapter adapter);
    }
}
