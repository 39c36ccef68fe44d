/*
 * Supplies the adapter base with its ZalroVio parts: each factory override returns a new access
 * adapter, access support object or DataPointAddressSupport.
 */
using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    public sealed class ZalroVioAdapter : AdapterBase
    {
        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new ZalroVioAccessAdapter();
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new ZalroVioAccessSupport();
        }

        protected override IDataPointSupport CreateDataPointSupport()
        {
            return new DataPointAddressSupport();
        }

        /// <summary>
        /// Both arguments are ignored, so every data point gets the Global context, whatever its
        /// address or parameters.
        /// </summary>
        public override DataPointContextType GetDataPointContextType(
            string address,
            IEnumerable<OnlineNamedParameter> parameters)
        {
            return DataPointContextType.Global;
        }
    }
}
