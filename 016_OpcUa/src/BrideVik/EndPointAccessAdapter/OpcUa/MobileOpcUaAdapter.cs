/*
 * Variant of the OPC UA adapter that always runs with the mobile-platform flag set.
 */
namespace BrideVik.EndPointAccessAdapter.OpcUa
{
    public class MobileOpcUaAdapter : OpcUaAdapter
    {
        public MobileOpcUaAdapter()
            : base(true)
        {
        }
    }
}
