using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Lets the host application supply UI services for an adapter (by adapter GUID) in place of
    /// those the adapter brings itself.
    /// </summary>
    public interface IEndPointUiProvider
    {
        IDataPointAddressConfigurationPanelFactory GetDataPointAddressConfigurationPanelFactoryOrNull(string adapterGuid);
        IDataPointImporter GetDataPointImporterOrNull(string adapterGuid);
    }
}
