/*
 * Entry point that gives the host base class a new ControlLogixAccessAdapter and a new
 * ControlLogixAccessSupport whenever it asks for them.
 */
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ControlLogix
{
    public sealed class ControlLogixAdapter : AdapterBase
    {
        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new ControlLogixAccessAdapter();
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new ControlLogixAccessSupport();
        }
    }
}
