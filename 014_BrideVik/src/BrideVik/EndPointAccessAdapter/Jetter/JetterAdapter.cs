/*
 * Ties the Jetter adapter together. The base class gets a new JetterAccessAdapter for data access
 * and a new JetterAccessSupport for parameter descriptions from the two overrides.
 */
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Jetter
{
    public sealed class JetterAdapter : AdapterBase
    {
        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new JetterAccessAdapter();
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new JetterAccessSupport();
        }
    }
}
