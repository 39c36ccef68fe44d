using System.ServiceModel;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal
{
    /// <summary>
    /// The service the library hosts in the customer application at
    /// net.tcp://127.0.0.1:&lt;49200..49299&gt;/&lt;channel&gt;/IWindowsApplicationEndPointAccess; the
    /// WindowsApplication adapter is its client.
    /// </summary>
    [ServiceContract]
    public interface IWindowsApplicationEndPointAccess : IEndPointAccess, IDataTableEndPointAccess, IWindowsApplicationAdapterInterfaceVersion
    {
    }
}
