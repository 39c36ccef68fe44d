/*
 * Abstract base that adds nothing to AccessAdapterBase.
 */
namespace BrideVik.EndPointAccessAdapter.Base
{
    public abstract class AddressAccessAdapterBase : AccessAdapterBase
    {
    }
}
