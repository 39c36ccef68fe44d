using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Entry point of the adapter for Windows applications that embed the WindowsApplication
    /// library.
    /// </summary>
    public sealed class WindowsApplicationAdapter : AdapterBase
    {
        protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
        {
            return new WindowsApplicationAccessAdapter();
        }

        protected override IEndPointAccessSupport CreateEndPointAccessSupport()
        {
            return new WindowsApplicationAccessSupport();
        }

        /// <summary>
        /// The context is chosen by the DataPointContextType parameter.
        /// </summary>
        public override DataPointContextType GetDataPointContextType(string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            return AccessAdapterBase.GetParameter(parameters, WindowsApplicationAccessAdapter.DataPointContextTypeParameterName, DataPointContextType.Global);
        }
    }
}
