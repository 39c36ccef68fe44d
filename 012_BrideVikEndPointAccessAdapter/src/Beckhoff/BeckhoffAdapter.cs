/*
 * Binds the Beckhoff access adapter and its support object into the adapter framework and creates
 * a new instance of each per factory call. Every data point is reported as Global, whatever its
 * address or parameters.
 */
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Beckhoff
{
    public sealed class BeckhoffAdapter : AdapterBase
    {
        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new BeckhoffAccessAdapter();
        }
        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new BeckhoffAccessSupport();
        }

        public override DataPointContextType GetDataPointContextType(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            return DataPointContextType.Global;
        }
    }

}
